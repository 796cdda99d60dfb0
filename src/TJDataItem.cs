/*
 * Holds one promotional entry: string fields filled by outside code, an icon image, portrait and
 * landscape insert images, and Sprites built from those images on demand. Outside code assigns the
 * Texture2D properties, and the ready flags then report which images are present. Each Sprite
 * getter wraps its matching texture in a centered, full-size Sprite and caches it for later reads.
 * Reading a Sprite before its texture is set logs a message and returns null.
 */
using UnityEngine;

namespace BelviNia.EvviTec.EvroNex
{
    public class TJDataItem {
        /// <summary>
        /// String fields default to empty rather than null, so readers can use them without null
        /// checks before they are filled.
        /// </summary>
        public string id = "";
        public bool enable = false;
        public string title = "";
        public string appTitle = "";
        public string appDescription = "";
        public string appCtatext = "";
        public string clickUrl = "";
        public string iconUrl = "";
        public string insertUrl_portrait = "";
        public string insertUrl_landscape = "";
        public string videoUrl = "";
        public string packages = "";
        public URLTYPE urlType = URLTYPE.h5;

        /// <summary>
        /// Backing fields for the texture properties. The setters store the reference unchecked, so
        /// assigning null makes the matching ready flag false again.
        /// </summary>
        private Texture2D _iconTexture2D;
        private Texture2D _insertTexture2D_portrait;
        private Texture2D _insertTexture2D_landscape;
        /// <summary>
        /// Cached Sprites, each built on the first read that finds its texture set and reused on
        /// later reads.
        /// </summary>
        private Sprite _iconSprite;
        private Sprite _insertSprite_portrait;
        private Sprite _insertSprite_landscape;

        /// <summary>
        /// True once iconTexture2D holds a non-null texture; iconSprite returns null whenever this
        /// is false.
        /// </summary>
        public bool isIconReady {
            get {
                return iconTexture2D != null;
            } 
        }

        public bool isInsertReady_portrait {
            get {
                return insertTexture2D_portrait != null;
            }
        }

        public bool isInsertReady_landscape {
            get {
                return insertTexture2D_landscape != null;
            }
        }

        public Texture2D iconTexture2D {
            get {
                return _iconTexture2D;
            }
            set {
                _iconTexture2D = value;
            }
        }

        public Texture2D insertTexture2D_portrait {
            get {
                return _insertTexture2D_portrait;
            }
            set {
                _insertTexture2D_portrait = value;
            }
        }

        public Texture2D insertTexture2D_landscape {
            get {
                return _insertTexture2D_landscape;
            }
            set {
                _insertTexture2D_landscape = value;
            }
        }

        public Sprite iconSprite {
            get {   
                if (iconTexture2D != null) {
                    if (_iconSprite == null) {
                        // The rect spans the whole texture, so a 128x128 icon gives (0,0,128,128),
                        // and the 0.5,0.5 pivot centers the Sprite.
                        _iconSprite = Sprite.Create(iconTexture2D, new Rect(0, 0, iconTexture2D.width, iconTexture2D.height), new Vector2(0.5f,0.5f));
                    }
                    return _iconSprite;
                }
                else {
                    // A missing texture is logged rather than thrown, so callers must handle the
                    // null result.
                    Debug.Log("icon texture2D 为空");
                    return null;
                }
            }
        }

        /// <summary>
        /// Same lazy build as iconSprite, using the portrait insert texture.
        /// </summary>
        public Sprite insertSprite_portrait {
            get {
                if (insertTexture2D_portrait != null) {
                    if (_insertSprite_portrait == null) {
                        _insertSprite_portrait = Sprite.Create(insertTexture2D_portrait, new Rect(0, 0, insertTexture2D_portrait.width, insertTexture2D_portrait.height), new Vector2(0.5f,0.5f));
                    }
                    return _insertSprite_portrait;
                }
                else {
                    Debug.Log("insert texture2D portrait 为空");
                    return null;
                }
            }
        }

        /// <summary>
        /// Same lazy build as iconSprite, using the landscape insert texture.
        /// </summary>
        public Sprite insertSprite_landscape {
            get {   
                if (insertTexture2D_landscape != null) {
                    if (_insertSprite_landscape == null) {
                        _insertSprite_landscape = Sprite.Create(insertTexture2D_landscape, new Rect(0, 0, insertTexture2D_landscape.width, insertTexture2D_landscape.height), new Vector2(0.5f,0.5f));
                    }
                    return _insertSprite_landscape;
                }
                else {
                    Debug.Log("insert texture2D landscape 为空");
                    return null;
                }
            }
        }
    }
}
