/*
 * Holds per-device branding strings and a render mode, with two flags derived from them. IsSony
 * compares Brand, lowercased, with a fixed brand string. IsSafeRenderMode requires RenderMode to
 * equal "SoftwareOnly" exactly. Both flags are false for a null or empty value.
 */
using System;

namespace Evernote.UI.Entities
{
    public struct DeviceSpecific
    {
        public string Brand { get; set; }
        public string TradeMark { get; set; }
        public string ImageFilePath { get; set; }
        public string WelcomeMessage { get; set; }
        public string RegistrationUrl { get; set; }
        public string HomePageLink { get; set; }
        public string LoginApplicationTitle { get; set; }

        public string RenderMode { get; set; }

        public bool IsSony
        {
            get
            {
                if (string.IsNullOrEmpty(Brand))
                    return false;
                return Brand.ToLower() == "sony";
            }
        }
        
        public bool IsSafeRenderMode
        {
            get
            {
                if (string.IsNullOrEmpty(RenderMode))
                    return false;
                return RenderMode == "SoftwareOnly";
            }
        }
    }
}
