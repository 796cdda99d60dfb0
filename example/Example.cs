/*
 * Drives the SDK from a console the way a game would. It reads a game key, a promo JSON file and
 * promo names from the arguments, falling back to "demo", "promo.json", "on" and "off", and starts
 * the shared TJMain. It calls PlayerLoop.Run after each step that may start coroutines, so their
 * web requests finish before anything is read. It then visits each icon and interstitial once,
 * printing it and firing its show and open events. Finally it feeds in the promo text, reports
 * every named promo and ends with a heartbeat.
 */
using System;
using System.IO;
using BelviNia.EvviTec.EvroNex;
using UnityEngine;

namespace BelviNia.EvviTec.EvroNex.Example
{
    /// <summary>
    /// Does the host's part: starts the SDK, plays its frames, shows and clicks each ad, hands it
    /// the promos as the Android side would, and prints what comes back.
    /// Arguments: game key, promo file, promo names.
    /// </summary>
    public static class Example
    {
        public static void Main(string[] args)
        {
            string gameKey = args.Length > 0 ? args[0] : "demo";
            string promoFile = args.Length > 1 ? args[1] : "promo.json";
            // args[2..] takes every argument from the third on, so any number of promo names can
            // be given.
            string[] promoNames = args.Length > 2 ? args[2..] : new string[] { "on", "off" };

            TJMain main = TJMain.Instance;
            main.Init(gameKey);
            PlayerLoop.Run();

            main.GetIconData();
            // FreshIcon moves to the next icon, and the tests show the items taking turns, so
            // GetIconCount rounds visit each icon once.
            for (int i = 0; i < main.GetIconCount(); i++)
            {
                TJDataItem icon = main.GetIconData();
                Print("icon", icon, icon.iconSprite);
                main.ShowIconEvent();
                main.OpenIconUrl();
                main.FreshIcon();
            }
            main.GetInsertData();
            for (int i = 0; i < main.GetInsertCount(); i++)
            {
                TJDataItem insert = main.GetInsertData();
                Print("insert", insert, insert.insertSprite_portrait);
                main.ShowInsertEvent();
                main.OpenInsertUrl();
                main.FreshInsert();
            }

            main.OnPromoEvent(File.ReadAllText(promoFile));
            PlayerLoop.Run();
            foreach (string name in promoNames)
            {
                if (!main.isPromoReady(name))
                {
                    Console.WriteLine("promo " + name + ": not ready");
                    continue;
                }
                TJPromoDataItem promo = main.GetPromoData(name);
                Sprite sprite = promo.sprite;
                Console.WriteLine("promo " + name + ": ready, sprite " + sprite.rect.width + " x " + sprite.rect.height);
                main.ShowPromoEvent(name);
                main.ClickPromoEvent(name);
                main.OpenUrl(promo.promoLink);
            }

            TJAnalysis.Heartbeat();
            PlayerLoop.Run();
        }

        static void Print(string kind, TJDataItem item, Sprite sprite)
        {
            Console.WriteLine(kind + " " + item.id + " " + item.title + " (" + item.urlType + "): sprite "
                + sprite.rect.width + " x " + sprite.rect.height);
        }
    }
}
