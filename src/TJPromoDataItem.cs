/*
 * Holds one promotion entry: id, name, link, on/off flag and loaded textures. Readiness needs the
 * flag and at least one texture. Each read of texture2D or sprite picks a texture at random, so
 * repeated reads may differ.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 导流对象
/// </summary>
namespace BelviNia.EvviTec.EvroNex
{
    public class TJPromoDataItem
    {

        public string[] promoImgLinks;

        /// <summary>
        /// 是否导流有效
        /// </summary>
        /// <value><c>true</c> if is promo ready; otherwise, <c>false</c>.</value>
        public bool isPromoReady
        {
            get
            {
                Debug.Log ("Length:" + texture2DList.Count);
                // False while no textures are loaded, even if promoState is true.
                return  ( texture2DList.Count>0 && promoState) ;
            }
        }

        public string id = "";
        public string promoName = "";
        public string promoLink = "";
        public bool promoState = false;
        public List<Texture2D> texture2DList = new List<Texture2D>();

        public Texture2D texture2D
        {
            get
            {
                if (texture2DList.Count > 0)
                {
                    // Range with int arguments excludes the max, so with 3 textures index is 0, 1
                    // or 2.
                    int index = UnityEngine.Random.Range(0, texture2DList.Count);
                    Debug.Log("index:" + index);
                    Debug.Log("texture2DList [index]:" + texture2DList[index]);
                    return texture2DList[index];
                }
                return null;
            }
        }

        public Sprite sprite
        {
            get
            {
                if (texture2DList.Count > 0)
                {
                    // Read once into a local so width, height and the sprite all come from the
                    // same random pick.
                    Texture2D texture2D = this.texture2D;
                    Debug.Log("temp:" + texture2D);
                    Sprite tmsprite = Sprite.Create(texture2D, new Rect(0, 0, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
                    Debug.Log("tmsprite:" + tmsprite);
                    return tmsprite;
                }
                return null;
            }
        }

    }
}
