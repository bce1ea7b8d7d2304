/*
 * Wraps an IRoMProcessor so range-of-motion values can be captured from a sensor orientation.
 * CaptureRoM splits a quaternion into tilt and twist angles and stores one magnitude in the
 * matching field of the wrapped processor's UserRoM. Every other member passes straight through to
 * the wrapped processor. The one exception is the UserRoM setter, which also calls ApplyValues
 * right after assigning.
 */
using System;
using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.RoM;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.RomProcessorAdapter
{
    /// <summary>
    /// Implements IRoMProcessor as well, so it can stand in wherever the wrapped processor is used.
    /// </summary>
    public class RoMProcessorAdapter : IRoMProcessorAdapter, IRoMProcessor
    {
        private readonly IRoMProcessor romProcessor;

        public RoMProcessorAdapter(IRoMProcessor romProcessor)
        {
            this.romProcessor = romProcessor;
        }

        /// <summary>
        /// Uses the given Quaternion to determine the tilt/twist values and sets
        /// the corresponding RoM adjustment
        /// </summary>
        public void CaptureRoM(RoMPlane romPlane, Quaternion romValueQuaternion)
        {
            var parameter = new TiltTwist(romValueQuaternion);
            // Each plane writes exactly one UserRoM field, and always as an absolute value. An
            // Axial angle of -30 captured for Axial_Right is stored as 30 in AxialRight. Opposite
            // directions therefore hold non-negative magnitudes in separate fields.
            switch (romPlane)
            {
                case RoMPlane.Axial_Right:
                    // The field is changed in place on the UserRoM object, not through the UserRoM
                    // setter, so ApplyValues is not called here. Callers that need that step must
                    // call ApplyValues after capturing.
                    romProcessor.UserRoM.AxialRight = Math.Abs(parameter.Axial);
                    break;
                case RoMPlane.Axial_Left:
                    romProcessor.UserRoM.AxialLeft = Math.Abs(parameter.Axial);
                    break;
                case RoMPlane.Lateral_Left:
                    romProcessor.UserRoM.LateralLeft = Math.Abs(parameter.Lateral);
                    break;
                case RoMPlane.Lateral_Right:
                    romProcessor.UserRoM.LateralRight = Math.Abs(parameter.Lateral);
                    break;
                case RoMPlane.Sagittal_Dorsal:
                    romProcessor.UserRoM.Extension = Math.Abs(parameter.Sagittal);
                    break;
                case RoMPlane.Sagittal_Ventral:
                    romProcessor.UserRoM.Flexion = Math.Abs(parameter.Sagittal);
                    break;
                default:
                    // Any RoMPlane value not listed above throws instead of being ignored, and
                    // UserRoM is left unchanged.
                    throw new NotSupportedException("not supported plane in rom capturing");
            }
        }

        public TiltTwist ScaleToExerciseRoM(TiltTwist tt)
        {
            return romProcessor.ScaleToExerciseRoM(tt);
        }

        public TiltTwist ScaleToExerciseRoM(Quaternion q)
        {
            return romProcessor.ScaleToExerciseRoM(q);
        }

        public TiltTwist ScaleToExerciseRoMInverted(TiltTwist tt)
        {
            return romProcessor.ScaleToExerciseRoMInverted(tt);
        }

        public TiltTwist ScaleToExerciseRoMInverted(Quaternion q)
        {
            return romProcessor.ScaleToExerciseRoMInverted(q);
        }

        public TiltTwist ScaleUnscaledWithSensitivity(TiltTwist tt)
        {
            return romProcessor.ScaleUnscaledWithSensitivity(tt);
        }

        public void SetSensitivity(int s)
        {
            romProcessor.SetSensitivity(s);
        }

        public void ApplyValues()
        {
            romProcessor.ApplyValues();
        }

        public RoM.RoM UserRoM
        {
            get => romProcessor.UserRoM;
            // The new RoM is assigned first and ApplyValues runs second, so the applied values
            // always reflect the RoM just set.
            set
            {
                romProcessor.UserRoM = value;
                ApplyValues();
            }
        }

        public RoM.RoM ClippingRoM
        {
            get => romProcessor.ClippingRoM;
            // Unlike UserRoM, setting ClippingRoM does not call ApplyValues.
            set => romProcessor.ClippingRoM = value;
        }


        public bool SmoothScaledData
        {
            get => romProcessor.SmoothScaledData;
            set => romProcessor.SmoothScaledData = value;
        }
    }
}
