// Stand-in for DOTween (DG.Tweening): the Ease enum and Robert Penner's easing equations on a 0..1 timeline.
using System;

namespace DG.Tweening
{
    /// <summary>
    /// The enum stops after InOutBounce, so DOTween's Flash, InFlash, OutFlash and InOutFlash eases
    /// do not exist here.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    internal static class Easing
    {
        /// <summary>
        /// These are fixed for every tween in this stub, unlike DOTween, where SetEase overloads
        /// can set overshoot, amplitude and period per tween.
        /// </summary>
        private const float Overshoot = 1.70158f;
        private const float Period = 0.3f;

        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return InOut(t, 2f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Out(t, 3f);
                case Ease.InOutCubic: return InOut(t, 3f);
                case Ease.InQuart: return MathF.Pow(t, 4f);
                case Ease.OutQuart: return Out(t, 4f);
                case Ease.InOutQuart: return InOut(t, 4f);
                case Ease.InQuint: return MathF.Pow(t, 5f);
                case Ease.OutQuint: return Out(t, 5f);
                case Ease.InOutQuint: return InOut(t, 5f);
                case Ease.InExpo: return MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, -20f * t + 10f);
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCirc: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? 0.5f * (1f - MathF.Sqrt(1f - 4f * t * t))
                        : 0.5f * (MathF.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InElastic: return 1f - OutElastic(1f - t);
                case Ease.OutElastic: return OutElastic(t);
                case Ease.InOutElastic:
                    return t < 0.5f ? 0.5f * (1f - OutElastic(1f - 2f * t)) : 0.5f * (1f + OutElastic(2f * t - 1f));
                case Ease.InBack: return InBack(t);
                case Ease.OutBack: return 1f - InBack(1f - t);
                case Ease.InOutBack:
                    return t < 0.5f ? 0.5f * InBack(2f * t) : 0.5f * (2f - InBack(2f - 2f * t));
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * (1f + OutBounce(2f * t - 1f));
                default: return t;
            }
        }

        private static float Out(float t, float power)
        {
            return 1f - MathF.Pow(1f - t, power);
        }

        private static float InOut(float t, float power)
        {
            return t < 0.5f ? 0.5f * MathF.Pow(2f * t, power) : 1f - 0.5f * MathF.Pow(2f - 2f * t, power);
        }

        private static float InBack(float t)
        {
            return t * t * ((Overshoot + 1f) * t - Overshoot);
        }

        private static float OutElastic(float t)
        {
            float s = Period / (2f * MathF.PI) * MathF.Asin(1f / Overshoot);
            return Overshoot * MathF.Pow(2f, -10f * t) * MathF.Sin((t - s) * 2f * MathF.PI / Period) + 1f;
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
