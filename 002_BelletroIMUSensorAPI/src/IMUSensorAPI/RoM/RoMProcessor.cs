using System;
using System.Linq;
using Belletro.Common.KinematicMath;
using System.Timers;

namespace Belletro.IMUSensorAPI.RoM
{
    /// <summary>
    /// Processes a user's RoM to compute exercise specific contributed RoM info from a sensor (in the range of 0 to 1).
    /// </summary>
    public class RoMProcessor : IRoMProcessor
    {
        /// <summary>
        /// The smallest value that a user's is allowed to have for a particular exercise RoM. This avoids division by zero where applicable.
        /// </summary>
        const float MinimumRoMAngle = 5f;

        /// <summary>
        /// Whether or not to smooth the sensor values for exercise RoM output.
        /// </summary>
        public bool SmoothScaledData { get; set; }

        /// <summary>
        /// This is the specific RoM a user has for this exercise. Defaults to 60° flexion, 20° extension and 45° for lateral and axial.
        /// </summary>
        public RoM UserRoM { get; set; }

        /// <summary>
        /// This clipping RoM is the upper limit of the UserRoM. The precise value is set per case.
        /// If the user's sensor want's to actuate more than the exercise RoM, it will be capped at this value.
        /// </summary>
        public RoM ClippingRoM { get; set; }

        /// <summary>
        /// Smoothing coefficients per dimension, derived from the user's RoM.
        /// </summary>
        private readonly TiltTwist filterConstant;

        /// <summary>
        /// Last smoothed output, fed back into the next smoothing step. It starts at 0.5 in every
        /// plane, the scaled neutral value, so the first outputs are not pulled toward 0.
        /// </summary>
        TiltTwist ttScaledFiltered;

        /// <summary>
        /// Initializes a new instance of the RoMProcessor class.
        /// </summary>
        public RoMProcessor()
        {
            // The clipping and user defaults are equal, so either divisor gives the same scaling
            // until one of them is changed.
            ClippingRoM = new RoM() { Flexion = 60f, Extension = 20f, LateralRight = 45f, LateralLeft = 45f, AxialRight = 45f, AxialLeft = 45f };
            UserRoM = new RoM() { Flexion = 60f, Extension = 20f, LateralRight = 45f, LateralLeft = 45f, AxialRight = 45f, AxialLeft = 45f };
            SmoothScaledData = true;
            // A constant of 1 means no smoothing until ApplyValues recomputes the coefficients.
            filterConstant = new TiltTwist(1.0f, 1.0f, 1.0f);
            ttScaledFiltered = new TiltTwist(0.5f, 0.5f, 0.5f);
        }

        /// <summary>
        /// Setting UserRoM or ClippingRoM doesn't immediatly update the RoMProcessor.
        /// After that the parameters can be applied immediatly or when needed via this method.
        /// </summary>
        public void ApplyValues()
        {
            // Only magnitudes are kept, and every user range is raised to at least 5 degrees so
            // the scaling divisors are never zero. Example: -3 becomes 5, and -40 becomes 40.
            UserRoM.Flexion = Math.Max(Math.Abs(UserRoM.Flexion), MinimumRoMAngle);
            UserRoM.Extension = Math.Max(Math.Abs(UserRoM.Extension), MinimumRoMAngle);
            UserRoM.LateralRight = Math.Max(Math.Abs(UserRoM.LateralRight), MinimumRoMAngle);
            UserRoM.LateralLeft = Math.Max(Math.Abs(UserRoM.LateralLeft), MinimumRoMAngle);
            UserRoM.AxialRight = Math.Max(Math.Abs(UserRoM.AxialRight), MinimumRoMAngle);
            UserRoM.AxialLeft = Math.Max(Math.Abs(UserRoM.AxialLeft), MinimumRoMAngle);

            // Clipping values keep their magnitude only; no minimum is applied to them.
            ClippingRoM.Flexion = Math.Abs(ClippingRoM.Flexion);
            ClippingRoM.Extension = Math.Abs(ClippingRoM.Extension);
            ClippingRoM.LateralRight = Math.Abs(ClippingRoM.LateralRight);
            ClippingRoM.LateralLeft = Math.Abs(ClippingRoM.LateralLeft);
            ClippingRoM.AxialRight = Math.Abs(ClippingRoM.AxialRight);
            ClippingRoM.AxialLeft = Math.Abs(ClippingRoM.AxialLeft);

            // The coefficients are derived from the corrected UserRoM, so this must run after the
            // normalization above.
            UpdateFilterCoefficients();
        }

        /// <summary>
        /// Smoothing weight per plane is sqrt(total - 10) / 10, clamped to [0.25, 1]; a larger
        /// total range means a weight nearer 1 and less smoothing. Example: sagittal 60 + 20 = 80
        /// gives sqrt(70) / 10 ≈ 0.84, and lateral 45 + 45 = 90 gives sqrt(80) / 10 ≈ 0.89.
        /// </summary>
        private void UpdateFilterCoefficients()
        {
            var sagittalTotal = UserRoM.Flexion + UserRoM.Extension;
            var lateralTotal = UserRoM.LateralRight + UserRoM.LateralLeft;
            var axialTotal = UserRoM.AxialRight + UserRoM.AxialLeft;

            // After ApplyValues each total is at least 10 (two 5 degree floors), so the root
            // argument is not negative. Totals up to 16.25 reach the 0.25 floor, and totals from
            // 110 reach the ceiling of 1.
            double FSagittal = Math.Sqrt(sagittalTotal - 10) / 10;
            double FLateral = Math.Sqrt(lateralTotal - 10) / 10;
            double FAxial = Math.Sqrt(axialTotal - 10) / 10;

            FSagittal = Math.Max(FSagittal, 0.25);
            FSagittal = Math.Min(FSagittal, 1);

            FLateral = Math.Max(FLateral, 0.25);
            FLateral = Math.Min(FLateral, 1);

            FAxial = Math.Max(FAxial, 0.25);
            FAxial = Math.Min(FAxial, 1);

            filterConstant.Sagittal = (float)FSagittal;
            filterConstant.Lateral = (float)FLateral;
            filterConstant.Axial = (float)FAxial;
        }

        /// <summary>
        /// Scales from the physical sensor angle to the exercise RoM.
        /// </summary>
        /// <param name="q">The current orientation the of sensor in quaternion representation</param>
        /// <returns>Returns the exercise specific RoM [0, 1] in the respective exercise dimensions.</returns>
        public TiltTwist ScaleToExerciseRoM(Quaternion q)
        {
            TiltTwist ttUnscaled = new TiltTwist(q);
            return ScaleToExerciseRoM(ttUnscaled);
        }

        /// <summary>
        /// Scales from the physical sensor angle to the exercise RoM.
        /// </summary>
        /// <param name="tt">The current orientation the of sensor in TiltTwist representation</param>
        /// <returns>Returns the exercise specific RoM [0, 1] in the respective exercise dimensions.</returns>
        public TiltTwist ScaleToExerciseRoM(TiltTwist tt)
        {
            // Each plane maps to [0, 1] with 0.5 as neutral. Positive angles go toward 1 using
            // Flexion, LateralRight and AxialLeft; other angles go toward 0 using Extension,
            // LateralLeft and AxialRight. The divisor is the smaller of the user and clipping
            // range.
            TiltTwist ttScaled = new TiltTwist();

            //Flexion and Extension
            if (tt.Sagittal > 0)
            {
                // An angle equal to the chosen range lands on exactly 1 (or 0) at sensitivity 1.
                // Example: Flexion 60 and angle 30 give 30 / 60 / 2 = 0.25, which becomes 0.75
                // after the shift.
                if (UserRoM.Flexion > ClippingRoM.Flexion)
                {
                    ttScaled.Sagittal = tt.Sagittal / ClippingRoM.Flexion / 2;
                }
                else
                {
                    ttScaled.Sagittal = tt.Sagittal / this.UserRoM.Flexion / 2;
                }

                // Sensitivity stretches the offset from neutral before the 0.5 shift. On this side
                // the offset is positive, so only the upper bound needs a clamp.
                ttScaled.Sagittal = sensitivityMultiplier * ttScaled.Sagittal + 0.5f;

                if (ttScaled.Sagittal > 1)
                {
                    ttScaled.Sagittal = 1;
                }
            }
            else
            {
                if (UserRoM.Extension > ClippingRoM.Extension)
                {
                    ttScaled.Sagittal = tt.Sagittal / ClippingRoM.Extension / 2;
                }
                else
                {
                    ttScaled.Sagittal = tt.Sagittal / this.UserRoM.Extension / 2;
                }

                ttScaled.Sagittal = sensitivityMultiplier * ttScaled.Sagittal + 0.5f;

                // An angle of exactly 0 takes this branch and yields 0.5.
                if (ttScaled.Sagittal < 0)
                {
                    ttScaled.Sagittal = 0;
                }
            }

            //LateralRight and LateralLeft
            if (tt.Lateral > 0)
            {
                if (UserRoM.LateralRight > ClippingRoM.LateralRight)
                {
                    ttScaled.Lateral = tt.Lateral / ClippingRoM.LateralRight / 2;
                }
                else
                {
                    ttScaled.Lateral = tt.Lateral / this.UserRoM.LateralRight / 2;
                }

                ttScaled.Lateral = sensitivityMultiplier * ttScaled.Lateral + 0.5f;

                if (ttScaled.Lateral > 1)
                {
                    ttScaled.Lateral = 1;
                }
            }
            else
            {
                if (UserRoM.LateralLeft > ClippingRoM.LateralLeft)
                {
                    ttScaled.Lateral = tt.Lateral / ClippingRoM.LateralLeft / 2;
                }
                else
                {
                    ttScaled.Lateral = tt.Lateral / this.UserRoM.LateralLeft / 2;
                }
            
                ttScaled.Lateral = sensitivityMultiplier * ttScaled.Lateral + 0.5f;

                if (ttScaled.Lateral < 0)
                {
                    ttScaled.Lateral = 0;
                }
            }

            //AxialRight and AxialLeft
            if (tt.Axial > 0)
            {
                // Positive axial angles use the left range and negative ones the right, the
                // opposite of the lateral pairing above.
                if (UserRoM.AxialLeft > ClippingRoM.AxialLeft)
                {
                    ttScaled.Axial = tt.Axial / ClippingRoM.AxialLeft / 2;
                }
                else
                {
                    ttScaled.Axial = tt.Axial / this.UserRoM.AxialLeft / 2;
                }

                ttScaled.Axial = sensitivityMultiplier * ttScaled.Axial + 0.5f;

                if (ttScaled.Axial > 1)
                {
                    ttScaled.Axial = 1;
                }
            }
            else
            {
                if (UserRoM.AxialRight > ClippingRoM.AxialRight)
                {
                    ttScaled.Axial = tt.Axial / ClippingRoM.AxialRight / 2;
                }
                else
                {
                    ttScaled.Axial = tt.Axial / this.UserRoM.AxialRight / 2;

                }

                ttScaled.Axial = sensitivityMultiplier * ttScaled.Axial + 0.5f;

                if (ttScaled.Axial < 0)
                {
                    ttScaled.Axial = 0;
                }
            }

            // Exponential smoothing: output = k * new + (1 - k) * previous output. Example: k
            // 0.84, new 1 and previous 0.5 give 0.92.
            if (this.SmoothScaledData)
            {
                //Smooth data with respect to user RoM
                ttScaled.Sagittal = filterConstant.Sagittal * ttScaled.Sagittal + (1 - filterConstant.Sagittal) * ttScaledFiltered.Sagittal;
                ttScaled.Lateral = filterConstant.Lateral * ttScaled.Lateral + (1 - filterConstant.Lateral) * ttScaledFiltered.Lateral;
                ttScaled.Axial = filterConstant.Axial * ttScaled.Axial + (1 - filterConstant.Axial) * ttScaledFiltered.Axial;
                // The smoothed value becomes the history for the next call. With smoothing off the
                // history is left as is, so turning it back on resumes from the last smoothed
                // value.
                ttScaledFiltered = ttScaled;
            }

            return ttScaled;
        }

        /// <summary>
        /// Scales from the physical sensor angle to the inverted exercise RoM.
        /// </summary>
        /// <param name="tt"></param>
        /// <returns></returns>
        public TiltTwist ScaleToExerciseRoMInverted(TiltTwist tt)
        {
            // Mirroring around 0.5 keeps neutral at 0.5. The smoothing history is updated the same
            // way as for the non-inverted call.
            TiltTwist ttScaled = ScaleToExerciseRoM(tt);

            return new TiltTwist(1 - ttScaled.Sagittal, 1 - ttScaled.Lateral, 1 - ttScaled.Axial);
        }

        /// <summary>
        /// Scales from the physical sensor angle to the inverted exercise RoM.
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        public TiltTwist ScaleToExerciseRoMInverted(Quaternion q)
        {
            TiltTwist ttUnscaled = new TiltTwist(q);
            return ScaleToExerciseRoMInverted(ttUnscaled);
        }

        /// <summary>
        /// This method is to be used for FF4Pointkneeling pose and instead of ScaleToExerciseRoM.
        /// It applies only the physical sensitivity, not a particular exercise RoM, to the tilttwists.
        /// </summary>
        /// <param name="tt"></param>
        /// <returns></returns>
        public TiltTwist ScaleUnscaledWithSensitivity(TiltTwist tt)
        {
            // No offset, range division or clamp is applied, so the result stays in the input's
            // angle units, and the smoothing history is not touched.
            return new TiltTwist()
            {
                Sagittal = tt.Sagittal * sensitivityMultiplier,
                Lateral = tt.Lateral * sensitivityMultiplier,
                Axial = tt.Axial * sensitivityMultiplier
            };
        }

        //Internal factor only for physical sensitivity control currently
        private float sensitivityMultiplier = 1;

        /// <summary>
        /// Use this method to set the sensitivity once in the RomProcessor and the scaled TiltTwist values will be corrected accordingly.
        /// </summary>
        /// <param name="s">sensitivity value between 0 and 100.</param>
        public void SetSensitivity(int s)
        {
            // limit s to 0..100
            s = Math.Min(s, 100);
            // After the clamp the base lies between 1/3 and 5/3 and is always positive. Examples:
            // 0 gives (1/3)^1.5 ≈ 0.19, 50 gives 1, and 100 gives (5/3)^1.5 ≈ 2.15.
            s = Math.Max(s, 0);

            // Map 0..100 to 1/3..5/3, then raise to the power of 1.5
            sensitivityMultiplier = (float)Math.Pow(((s - 50) / 75.0f + 1), 1.5);
        }
    }
}
