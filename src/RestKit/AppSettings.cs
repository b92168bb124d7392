/*
 * Holds static build settings read across the app: the target environment and its host, the app
 * name, feature flags, the supported languages and the conversion between language codes and
 * SystemLanguage values.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RestKit
{
    public class AppSettings
    {
        public static Environments Environment = Environments.PROD; 

        /// <summary>
        /// Chosen on every read from Environment; environments with no host return a text message
        /// in place of a URL.
        /// </summary>
        public static string serverHost
        {
            get
            {
                switch (Environment)
                {
                    case Environments.STAGING:
                        return "https://staging-server.example";
                    case Environments.BETA:
                        return "Unknow environnement";
                    case Environments.PROD:
                        return "https://www.app-server.example";
                    default:
                        return "Unknow environnement";
                }

            }
        }

        public static string appName = "WheelsOnTheBus";

        public static string APIKey = "YOUR_API_KEY";
        public static bool isAmazonBuild = false;

        public static bool isChristmas = false;
        public static bool isEaster = false;

        //Languages
        public static SystemLanguage defaultLanguage = SystemLanguage.English;
        /// <summary>
        /// Language() only returns a device language found here; others fall back to
        /// defaultLanguage.
        /// </summary>
        public static List<SystemLanguage> availableLanguage = new List<SystemLanguage> {
        SystemLanguage.French,
        SystemLanguage.English,
        SystemLanguage.Spanish,
        SystemLanguage.Chinese
    };

        /// <summary>
        /// Unrecognised codes, including differently cased ones such as "FR", give English.
        /// </summary>
        public static SystemLanguage StringToSystemLanguage(string lang)
        {
            SystemLanguage systemLang = SystemLanguage.English;
            switch (lang)
            {
                case "en":
                    systemLang = SystemLanguage.English;
                    break;
                case "fr":
                    systemLang = SystemLanguage.French;
                    break;
                case "es":
                    systemLang = SystemLanguage.Spanish;
                    break;
                case "zh":
                    systemLang = SystemLanguage.Chinese;
                    break;

                default:
                    break;
            }
            return systemLang;
        }

        /// <summary>
        /// Languages outside the four handled give "en".
        /// </summary>
        public static string LanguageSystemToString(SystemLanguage lang)
        {
            string systemLang = "en";
            switch (lang)
            {
                case SystemLanguage.English:
                    systemLang = "en";
                    break;
                case SystemLanguage.French:
                    systemLang = "fr";
                    break;
                case SystemLanguage.Spanish:
                    systemLang = "es";
                    break;
                case SystemLanguage.Chinese:
                    systemLang = "zh";
                    break;

                default:
                    break;
            }
            return systemLang;
        }

        //Universal mode
        public static bool hasInAppPurchase = false;
        public static bool hasAssetBundleDownload = false;

        //Setting Param
        public static Dictionary<string, bool> parameters = new Dictionary<string, bool>
    {
        {"sound", true},
        {"langue", true}
    };

        //Debug
        public static bool attachNonLoggedInKid = true;

        public static bool IsHD()
        {
            // Only heights above 768 pixels count as HD.
            bool isHD = Screen.height > 768;
            return isHD;
        }
        public static string CurrentDevice()
        {
            return "android"; 
        }
        public static string Generation()
        {
            return "android-hd";
        }

        /* url production */
        public static string contentHost = "https://content-cdn.example/" + Environment.ToString().ToLower() + "/" + appName + "/manifest.xml";

        public static string uservoiceURL = "http://feedback-portal.example/";
    }
}
