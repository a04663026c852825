/*
 * Owns one FadeBg overlay and moves its fade ratio from the current value toward a target over a
 * number of 60 Hz ticks. Create builds the singleton and its background, Destroy releases them,
 * and GetInstance returns null outside that span. StartFade or SetFadeRatio set the target. Update
 * must run each frame to advance the countdown, interpolate the ratio linearly and push the ratio
 * and Z position to the background. Reset puts the overlay on the back layer with ratio 0 and no Z
 * offset.
 */
namespace Pelrania
{
    using UnityEngine;

    public class FadeMng
    {
        /// <summary>
        /// Caps how many ticks one frame may advance the countdown, so a long frame moves the fade
        /// by at most two ticks.
        /// </summary>
        private const float UpdateMax = 2.0f;

        private static FadeMng instance_ = null;

        private FadeBg bg_ = null;

        private bool isFront_ = false;
        /// <summary>
        /// fadeRatio_ is the value sent to the background. fadeRatioPrev_ and fadeRatioNext_ are
        /// the start and target of the running fade.
        /// </summary>
        private float fadeRatio_ = 0.0f;
        private float fadeRatioPrev_ = 0.0f;
        private float fadeRatioNext_ = 0.0f;
        /// <summary>
        /// Counts down from fadeCountMax_ in ticks. Any value above zero means a fade is running.
        /// </summary>
        private float fadeCount_ = 0.0f;
        private float fadeCountMax_ = 0.0f;
        private float posZOffSet_ = 0.0f;

        public FadeMng()
        {
            //nothing to do.
        }

        //-----------------------------------------------------------------------------
        /*!
            @brief シングルトンオブジェクトを作成します
            @param  なし
            @retval 作成したオブジェクトへのポインタ
        */
        //-----------------------------------------------------------------------------
        public static FadeMng Create()
        {
            // A second Create logs an error and returns the existing instance without
            // reinitialising it.
            if (instance_ != null)
            {
                solritor.Debug.Error("シングルトンオブジェクトFadeMngを多重生成");
                return instance_;
            }

            instance_ = new FadeMng();
            instance_.Init();
            return instance_;
        }

        //-----------------------------------------------------------------------------
        /*!
            @brief シングルトンオブジェクトを削除します
            @param  なし
            @retval なし
        */
        //-----------------------------------------------------------------------------
        public static void Destroy()
        {
            if (instance_ == null)
            {
                return;
            }

            // Term releases the background before the instance is dropped, and GetInstance then
            // returns null until Create runs again.
            instance_.Term();
            instance_ = null;
        }

        //-----------------------------------------------------------------------------
        /*!
            @brief シングルトンオブジェクトを取得します
            @param  なし
            @retval オブジェクトへのポインタ
        */
        //-----------------------------------------------------------------------------
        public static FadeMng GetInstance()
        {
            return instance_;
        }


        //-----------------------------------------------------------------------------
        /*!
            @brief 初期化を行います
            @param  なし
            @retval なし
        */
        //-----------------------------------------------------------------------------
        private void Init()
        {
            {
                bg_ = new FadeBg();
                solritor.Debug.Assert(!(bg_ == null));
            }

            isFront_ = false;
            fadeRatio_ = 0.0f;
            fadeRatioPrev_ = 0.0f;
            fadeRatioNext_ = 0.0f;
            fadeCount_ = 0.0f;
            fadeCountMax_ = 0.0f;
            posZOffSet_ = 0.0f;
        }


        //-----------------------------------------------------------------------------
        /*!
            @brief 解放を行います
            @param  なし
            @retval なし
         */
        //-----------------------------------------------------------------------------
        private void Term()
        {
            if (bg_ != null)
            {
                bg_.PreDestroy();
                bg_ = null;
            }
        }

        //-----------------------------------------------------------------------------
        /*!
            @brief 更新を行います
            @param  なし
            @retval なし
        */
        //-----------------------------------------------------------------------------
        public void Update()
        {
            if (fadeCount_ > 0.0f)
            {
                // Converts elapsed seconds to 60 Hz ticks. At 30 fps, deltaTime of about 0.033
                // gives about 2 ticks, and a 0.1 s frame would give 6 but is clamped to 2.
                float advance = 60.0f * Time.deltaTime;
                if (advance > UpdateMax)
                {
                    advance = UpdateMax;
                }

                fadeCount_ -= advance;
                // Clamping to zero sends control to the else branch, which snaps fadeRatio_
                // exactly to the target.
                if (fadeCount_ < 0.0f)
                {
                    fadeCount_ = 0.0f;
                }

                if (fadeCount_ > 0.0f)
                {
                    // fadeCountMax_ is positive here because both counters come from the same
                    // fadeTime. For example, fading from 0 to 1 over 30 ticks with 15 ticks left
                    // gives a = 0.5 and a ratio of 0.5.
                    float a = 1.0f - (fadeCount_ / fadeCountMax_);

                    fadeRatio_ = fadeRatioPrev_ + ((fadeRatioNext_ - fadeRatioPrev_) * a);
                }
                else
                {
                    fadeRatio_ = fadeRatioNext_;
                }
            }

            if (bg_ != null)
            {
                // The background sits at Z -19 in front mode and -18 otherwise, shifted by
                // posZOffSet_. These values are pushed every frame, even when no fade is running.
                bg_.SetPosZ((isFront_ ? -19.0f : -18.0f) + posZOffSet_);
                bg_.SetFadeRatio(fadeRatio_);
                bg_.Update();
            }
        }

        public void Reset()
        {
            SetFront(false);
            SetFadeRatio(0.0f);
            SetPosZOffSet(0.0f);
        }

        public void SetFront(bool isFront)
        {
            isFront_ = isFront;
        }

        public void SetFadeRatio(float fadeRatio)
        {
            // A zero-length fade sets the ratio at once and stops any fade in progress.
            StartFade(fadeRatio, 0);
        }

        public float GetFadeRatio()
        {
            return fadeRatio_;
        }

        /// <summary>
        /// fadeTime counts 60 Hz ticks, not seconds, and negative values count as zero.
        /// </summary>
        public void StartFade(float fadeRatio, int fadeTime)
        {
            if (fadeTime < 0)
            {
                fadeTime = 0;
            }

            // A new fade starts from the current ratio, which may be mid-fade, so retargeting does
            // not jump.
            fadeRatioPrev_ = fadeRatio_;
            fadeRatioNext_ = fadeRatio;
            if (fadeTime <= 0)
            {
                fadeRatio_ = fadeRatio;
            }

            fadeCount_ = (float)fadeTime;
            fadeCountMax_ = (float)fadeTime;
        }

        public bool IsFading()
        {
            return fadeCount_ > 0.0f;
        }

        public void SetPosZOffSet(float value)
        {
            posZOffSet_ = value;
        }
    }
}
