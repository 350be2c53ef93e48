/*
 * Holds lighting and color settings whose defaults are the field initializers; the reset methods
 * copy from a fresh instance, so the defaults live in one place.
 */
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk {
    public class ConfigurationData
    {
        public float lightIntensive = 1f;
        public float lightAngle = 41f;
        public float lightDistance = 0.75f;
        public Vector3 pointInLightPlan = new Vector3(0,0,0);

        public Color colorWall = Color.white;
        public Color colorWarmSofa = Color.white;

        public float sliderWarmSofa = 0.5f;
        public string pathToBackgroundImage;
        public bool SaveFormattedJson;

        public void ResetLightSettings() {
            var newConfig = new ConfigurationData();

            // The warm sofa slider and color are reset together with the light values. Only
            // ResetColorSettings resets colorWall, and neither method touches
            // pathToBackgroundImage or SaveFormattedJson.
            lightIntensive = newConfig.lightIntensive;
            lightAngle = newConfig.lightAngle;
            lightDistance = newConfig.lightDistance;
            pointInLightPlan = newConfig.pointInLightPlan;
            sliderWarmSofa = newConfig.sliderWarmSofa;
            colorWarmSofa = newConfig.colorWarmSofa;
        }
        public void ResetColorSettings() {
            var newConfig = new ConfigurationData();
            colorWall = newConfig.colorWall;
        }
    }

}
