using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;

namespace RestKit
{
    /// <summary>
    /// Builds the JSON bodies of the requests to the account server.
    /// </summary>
    public static class EncodeJSON
    {
        /// <summary>
        /// A kid goes with its public fields (its state included). Its offline flags say what is
        /// left to send: they stay on the device, so a kid read back from the server has none.
        /// </summary>
        public static readonly JsonSerializerOptions kidFormat = new JsonSerializerOptions
        {
            IncludeFields = true,
            IgnoreReadOnlyProperties = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Type == typeof(KidData))
                        {
                            foreach (JsonPropertyInfo flag in info.Properties.Where(p => p.Name == "FlagUpdate" || p.Name == "flagSend").ToList())
                            {
                                info.Properties.Remove(flag);
                            }
                        }
                    }
                }
            }
        };

        public static string CreateParam_Kid(KidData kid)
        {
            return JsonSerializer.Serialize(kid, kidFormat);
        }

        public static string CreateParam_DriverLicense(string token, string email, string kidName, string driverLicenseNumber, int panelProgression, int traficLightProgression, int cleanProgression, int rightPathProgression, int overallProgression, string lang)
        {
            JsonObject param = new JsonObject
            {
                ["token"] = token,
                ["email"] = email,
                ["kidName"] = kidName,
                ["driverLicenseNumber"] = driverLicenseNumber,
                ["panelProgression"] = panelProgression,
                ["traficLightProgression"] = traficLightProgression,
                ["cleanProgression"] = cleanProgression,
                ["rightPathProgression"] = rightPathProgression,
                ["overallProgression"] = overallProgression,
                ["lang"] = lang
            };
            return param.ToJsonString();
        }
    }
}
