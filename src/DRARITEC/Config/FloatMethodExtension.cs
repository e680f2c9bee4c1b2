/*
 * Classifies FloatMethod values: only Float and FloatInWaterWithoutEffect count as floating in
 * water.
 */
using UnityEngine;

namespace DRARITEC.Config
{
    public static class FloatMethodExtension
    {
        public static bool IsFloatInWater(this FloatMethod floatMethod)
        {
            return floatMethod == FloatMethod.Float
            || floatMethod == FloatMethod.FloatInWaterWithoutEffect;
        }
    }
}
