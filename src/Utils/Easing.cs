/*
 * Maps a progress fraction to an eased fraction for animations. GetEasingValue is the only public
 * entry point: it switches on an EaseType and forwards the input to one private static curve. Each
 * curve is a pure function of its single float with no shared state, so calls can come in any
 * order and from any thread. The math runs in double through System.Math and is cast back to
 * float. Nothing clamps the input or the result, and the Back, Swing and BouncePast curves, among
 * others, leave the 0 to 1 range between their ends.
 */
using System;

namespace HMI.Utils
{
    public class Easing
    {
        /// <summary>
        /// Evaluates one of the easing type functions, allowing you to quickly and easily change
        /// out one easing function for another.
        /// </summary>
        /// <returns>value based on the equation defined by the easeType parameter.</returns>
        /// <param name="easeType">the type of easing function to use</param>
        /// <param name="percentage">percentage to be used in the function. This should be between 0.0 and 1.0</param>
        public static float GetEasingValue(EaseType easeType, float percentage)
        {
            // Any value without a case here takes the default branch and is returned unchanged,
            // exactly like Linear. That includes EaseType.None, which Enums.ParseEaseType returns
            // for unknown text.
            switch (easeType)
            {
                case EaseType.Linear:
                    return percentage;
                case EaseType.InQuadratic:
                    return EaseInQuadratic(percentage);
                case EaseType.OutQuadratic:
                    return EaseOutQuadratic(percentage);
                case EaseType.InOutQuadratic:
                    return EaseInOutQuadratic(percentage);
                case EaseType.InCubic:
                    return EaseInCubic(percentage);
                case EaseType.OutCubic:
                    return EaseOutCubic(percentage);
                case EaseType.InOutCubic:
                    return EaseInOutCubic(percentage);
                case EaseType.InQuartic:
                    return EaseInQuartic(percentage);
                case EaseType.OutQuartic:
                    return EaseOutQuartic(percentage);
                case EaseType.InOutQuartic:
                    return EaseInOutQuartic(percentage);
                case EaseType.InSine:
                    return EaseInSine(percentage);
                case EaseType.OutSine:
                    return EaseOutSine(percentage);
                case EaseType.InOutSine:
                    return EaseInOutSine(percentage);
                case EaseType.InExponential:
                    return EaseInExponential(percentage);
                case EaseType.OutExponential:
                    return EaseOutExponential(percentage);
                case EaseType.InOutExponential:
                    return EaseInOutExponential(percentage);
                case EaseType.InCircular:
                    return EaseInCircular(percentage);
                case EaseType.OutCircular:
                    return EaseOutCircular(percentage);
                case EaseType.InOutCircular:
                    return EaseInOutCircular(percentage);
                case EaseType.InBack:
                    return EaseInBack(percentage);
                case EaseType.OutBack:
                    return EaseOutBack(percentage);
                case EaseType.InOutBack:
                    return EaseInOutBack(percentage);
                case EaseType.Elastic:
                    return EaseElastic(percentage);
                case EaseType.SwingFromTo:
                    return EaseSwingFromTo(percentage);
                case EaseType.SwingFrom:
                    return EaseSwingFrom(percentage);
                case EaseType.SwingTo:
                    return EaseSwingTo(percentage);
                case EaseType.Bounce:
                    return EaseBounce(percentage);
                case EaseType.BouncePast:
                    return EaseBouncePast(percentage);
                case EaseType.FromTo:
                    return EaseFromTo(percentage);
                case EaseType.From:
                    return EaseFrom(percentage);
                case EaseType.To:
                    return EaseTo(percentage);
                default:
                    return percentage;
            }
        }


        #region Quadratic Easing functions

        private static float EaseInQuadratic(float pos)
        {
            return (float)Math.Pow(pos, 2);
        }

        private static float EaseOutQuadratic(float pos)
        {
            // Mirrors the in-curve so it starts fast and slows toward 1: pos 0.5 gives (pos - 1)^2
            // = 0.25, and -(0.25 - 1) = 0.75.
            return (float)-(Math.Pow((pos - 1), 2) - 1);
        }

        private static float EaseInOutQuadratic(float pos)
        {
            // Dividing by 0.5 rescales the input to 0..2 so each half uses its own curve scaled by
            // 0.5; e.g. 0.25 becomes 0.5 and returns 0.5 * 0.25 = 0.125.
            if ((pos /= 0.5f) < 1f)
                return (float)(0.5 * Math.Pow(pos, 2));
            // (pos -= 2) runs before the right-hand pos is read, so both factors use the shifted
            // value: 0.75 becomes 1.5, then -0.5, and -0.5 * (0.25 - 2) = 0.875.
            return (float)(-0.5 * ((pos -= 2) * pos - 2));
        }

        #endregion


        #region Cubic Easing functions

        private static float EaseInCubic(float pos)
        {
            return (float)Math.Pow(pos, 3);
        }

        private static float EaseOutCubic(float pos)
        {
            // Shifting to pos - 1 puts the steep part at the start: 0.5 gives (-0.5)^3 + 1 =
            // 0.875.
            return (float)(Math.Pow((pos - 1), 3) + 1);
        }

        private static float EaseInOutCubic(float pos)
        {
            if ((pos /= 0.5f) < 1f)
                return (float)(0.5 * Math.Pow(pos, 3));
            // The second half shifts the 0..2 value down by 2: 0.75 becomes 1.5, (-0.5)^3 =
            // -0.125, and 0.5 * 1.875 = 0.9375. At pos 0.5 the rescaled value is exactly 1, which
            // lands here and gives 0.5, so the halves meet.
            return (float)(0.5 * (Math.Pow((pos - 2), 3) + 2));
        }

        #endregion


        #region Quartic Easing functions

        private static float EaseInQuartic(float pos)
        {
            return (float)Math.Pow(pos, 4);
        }

        private static float EaseOutQuartic(float pos)
        {
            // An even power loses the sign, so the result is negated and shifted: 0.5 gives
            // -(0.0625 - 1) = 0.9375.
            return (float)-(Math.Pow((pos - 1), 4) - 1);
        }

        private static float EaseInOutQuartic(float pos)
        {
            if ((pos /= 0.5f) < 1f)
                return (float)(0.5 * Math.Pow(pos, 4));
            // 0.75 becomes 1.5, then -0.5 after the in-place subtract; (-0.5) * (-0.125) = 0.0625,
            // and -0.5 * (0.0625 - 2) = 0.96875.
            return (float)(-0.5 * ((pos -= 2) * Math.Pow(pos, 3) - 2));
        }

        #endregion


        #region Quintic Easing functions

        private static float EaseInQuint(float pos)
        {
            return (float)Math.Pow(pos, 5);
        }

        private static float EaseOutQuint(float pos)
        {
            return (float)(Math.Pow((pos - 1), 5) + 1);
        }

        private static float EaseInOutQuint(float pos)
        {
            if ((pos /= 0.5f) < 1f)
                return (float)(0.5 * Math.Pow(pos, 5));

            return (float)(0.5 * (Math.Pow((pos - 2), 5) + 2));
        }

        #endregion


        #region Sinusoidal Easing functions

        private static float EaseInSine(float pos)
        {
            // A quarter cosine wave that starts slowly: 0.5 gives 1 - cos(pi/4) ≈ 0.293.
            return (float)(-Math.Cos(0.5 * Math.PI * pos) + 1);
        }

        private static float EaseOutSine(float pos)
        {
            return (float)Math.Sin(0.5 * Math.PI * pos);
        }

        private static float EaseInOutSine(float pos)
        {
            // A half cosine wave already spans 0..1 symmetrically, so no halving branch is needed:
            // 0.5 gives -0.5 * (0 - 1) = 0.5.
            return (float)(-0.5 * (Math.Cos(Math.PI * pos) - 1));
        }

        #endregion


        #region Exponential Easing functions

        private static float EaseInExponential(float pos)
        {
            // 2^(10(pos - 1)) is 2^-10 ≈ 0.00098 at pos 0, so the explicit check pins the start to
            // exactly 0.
            return (float)(pos == 0 ? 0 : Math.Pow(2, (10 * (pos - 1))));
        }

        private static float EaseOutExponential(float pos)
        {
            // Likewise 1 - 2^-10 ≈ 0.999 at pos 1, so pos == 1 is special-cased to return exactly
            // 1.
            return (float)(pos == 1 ? 1 : -Math.Pow(2, -10 * pos) + 1);
        }

        private static float EaseInOutExponential(float pos)
        {
            // Both ends are fixed first for the same reason as in the one-sided curves. The test
            // is exact float equality, so inputs merely near 0 or 1 still go through the formula.
            if (pos == 0)
                return 0;

            if (pos == 1)
                return 1;

            if ((pos /= 0.5f) < 1)
                return (float)(0.5 * Math.Pow(2, 10 * (pos - 1)));

            // --pos decrements before use: 0.75 becomes 1.5, then 0.5, and 0.5 * (2 - 2^-5) =
            // 0.984375.
            return (float)(0.5 * (-Math.Pow(2, -10 * --pos) + 2));
        }

        #endregion


        #region Circular Easing functions

        private static float EaseInCircular(float pos)
        {
            // A quarter circle: 0.5 gives 1 - sqrt(0.75) ≈ 0.134. Inputs beyond -1..1 make
            // Math.Sqrt return NaN.
            return (float)-(Math.Sqrt(1 - (pos * pos)) - 1);
        }

        private static float EaseOutCircular(float pos)
        {
            return (float)Math.Sqrt(1 - Math.Pow((pos - 1), 2));
        }

        private static float EaseInOutCircular(float pos)
        {
            if ((pos /= 0.5f) < 1f)
                return (float)(-0.5 * (Math.Sqrt(1 - pos * pos) - 1));
            // (pos -= 2) happens before pos * pos is read: 0.75 becomes 1.5, then -0.5, and 0.5 *
            // (sqrt(0.75) + 1) ≈ 0.933.
            return (float)(0.5 * (Math.Sqrt(1 - (pos -= 2) * pos) + 1));
        }

        #endregion

        #region EaseOutBounce
        private static float EaseOutBounce(float pos)
        {
            // Four parabolic segments are split at 1/2.75, 2/2.75 and 2.5/2.75. The first climbs
            // from 0 to 7.5625 / 2.75^2 = 1 at its boundary.
            if (pos < (1 / 2.75))
            {
                return (float)(7.5625 * pos * pos);
            }

            if (pos < (2 / 2.75))
            {
                // Each later segment shifts pos to its own midpoint before squaring and adds a
                // rising floor (0.75, then 0.9375, then 0.984375), so each bounce is lower than
                // the last.
                return (float)(7.5625 * (pos -= (1.5f / 2.75f)) * pos + 0.75);
            }

            if (pos < (2.5 / 2.75))
            {
                return (float)(7.5625 * (pos -= (2.25f / 2.75f)) * pos + 0.9375);
            }

            // At pos 1 the shift leaves 0.125 / 2.75; its square times 7.5625 is 0.015625, so the
            // result is 0.984375 + 0.015625 = 1.
            return (float)(7.5625 * (pos -= (2.625f / 2.75f)) * pos + 0.984375);
        }
        #endregion

        #region EaseInBack
        private static float EaseInBack(float pos)
        {
            // s sets how far the curve dips below 0 before rising: 0.5 gives 0.25 * (2.70158 * 0.5
            // - 1.70158) ≈ -0.088.
            double s = 1.70158;

            return (float)((pos) * pos * ((s + 1) * pos - s));
        }
        #endregion

        #region EaseOutBack
        private static float EaseOutBack(float pos)
        {
            double s = 1.70158;

            // pos becomes pos - 1 before the remaining factors read it. Input 0.5 gives 0.25 *
            // 0.35079 + 1 ≈ 1.088, overshooting 1 before settling back.
            return (float)((pos = pos - 1) * pos * ((s + 1) * pos + s) + 1);
        }
        #endregion

        #region EaseInOutBack
        private static float EaseInOutBack(float pos)
        {
            double s = 1.70158;

            if ((pos /= 0.5f) < 1)
            {
                // s is a local, so it is reset on each call and multiplied by 1.525 exactly once
                // in whichever branch runs. The assignment happens before the trailing s is read,
                // so both uses see ≈ 2.5949.
                return (float)(0.5 * (pos * pos * (((s *= (1.525)) + 1) * pos - s)));
            }

            return (float)(0.5 * ((pos -= 2) * pos * (((s *= (1.525)) + 1) * pos + s) + 2));

        }
        #endregion

        #region EaseElastic
        private static float EaseElastic(float pos)
        {
            // A sine wave around 1 whose amplitude shrinks by the factor 4^(-8 pos). Near pos 1
            // that factor is about 1.5e-5, so the result settles at 1.
            return (float)(-1 * Math.Pow(4, (-8 * pos)) * Math.Sin((pos * 6 - 1) * (2 * Math.PI) / 2) + 1);
        }
        #endregion

        #region SwingFromTo
        private static float EaseSwingFromTo(float pos)
        {
            double s = 1.70158;
            // Same formula as EaseInOutBack, written as a conditional. The in-place divide inside
            // the condition feeds the rescaled pos to whichever branch runs.
            return (float)(((pos /= 0.5f) < 1) ? 0.5 * (pos * pos * (((s *= (1.525)) + 1) * pos - s)) :
              0.5 * ((pos -= 2) * pos * (((s *= (1.525)) + 1) * pos + s) + 2));
        }

        #endregion

        #region SwingFrom
        private static float EaseSwingFrom(float pos)
        {
            double s = 1.70158;
            // Same formula as EaseInBack, so it dips below 0 early on.
            return (float)(pos * pos * ((s + 1) * pos - s));
        }

        #endregion

        #region SwingTo
        private static float EaseSwingTo(float pos)
        {
            double s = 1.70158;
            // Same formula as EaseOutBack, so it overshoots 1 before ending there.
            return (float)((pos -= 1) * pos * ((s + 1) * pos + s) + 1);
        }

        #endregion

        #region EaseBounce
        /// <summary>
        /// Uses the same four segments and constants as EaseOutBounce.
        /// </summary>
        private static float EaseBounce(float pos)
        {
            if (pos < (1 / 2.75))
            {
                return (float)(7.5625 * pos * pos);
            }

            if (pos < (2 / 2.75))
            {
                return (float)(7.5625 * (pos -= (1.5f / 2.75f)) * pos + 0.75);
            }

            if (pos < (2.5 / 2.75))
            {
                return (float)(7.5625 * (pos -= (2.25f / 2.75f)) * pos + 0.9375);
            }

            return (float)(7.5625 * (pos -= (2.625f / 2.75f)) * pos + 0.984375);
        }
        #endregion

        #region EaseBouncePast
        private static float EaseBouncePast(float pos)
        {
            if (pos < (1 / 2.75))
            {
                return (float)(7.5625 * pos * pos);
            }

            if (pos < (2 / 2.75))
            {
                // From the second segment on, the value is reflected as 2 minus the bounce, so it
                // rises past 1 instead of falling short. The middle of this segment, pos =
                // 1.5/2.75, gives 2 - 0.75 = 1.25, and pos 1 still ends at 2 - 1 = 1.
                return (float)(2 - (7.5625 * (pos -= (1.5f / 2.75f)) * pos + 0.75));
            }

            if (pos < (2.5 / 2.75))
            {
                return (float)(2 - (7.5625 * (pos -= (2.25f / 2.75f)) * pos + 0.9375));
            }

            return (float)(2 - (7.5625 * (pos -= (2.625f / 2.75f)) * pos + 0.984375));
        }
        #endregion

        #region FromTo
        private static float EaseFromTo(float pos)
        {
            // Same formula as EaseInOutQuartic.
            if ((pos /= 0.5f) < 1f)
                return (float)(0.5 * Math.Pow(pos, 4));
            return (float)(-0.5 * ((pos -= 2) * Math.Pow(pos, 3) - 2));
        }
        #endregion

        #region From
        private static float EaseFrom(float pos)
        {
            // Same formula as EaseInQuartic.
            return (float)Math.Pow(pos, 4);
        }
        #endregion

        #region To
        private static float EaseTo(float pos)
        {
            // A fourth root, so it rises steeply at first: 0.5 gives ≈ 0.841. A negative input
            // makes Math.Pow return NaN.
            return (float)Math.Pow(pos, 0.25f);
        }
        #endregion
    }
}
