using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.RoM
{
    /// <summary>
    /// Each plane has a positive and a negative direction. The trunk names below reuse the same
    /// underlying values, so Axial_Left == AxialPos. A switch cannot list an alias and its base as
    /// separate cases, and ToString on a shared value returns only one of the names.
    /// </summary>
    public enum RoMPlane
    { 
        /// <summary> RoM Axial Positiv (inversion of the leg) </summary>
        AxialPos,
        /// <summary> RoM Axial Negativ (eversion of the leg)  </summary>
        AxialNeg,
        /// <summary> RoM Lateral Positiv (folding inside in relation to the body)</summary>
        LateralPos,
        /// <summary> RoM Lateral Negativ (folding outside in relation to the body)</summary>
        LateralNeg,
        /// <summary> RoM Sagittal Positiv (stepping forward) </summary>
        SagittalPos,
        /// <summary> RoM Sagittal Negativ (stepping backwards) </summary>
        SagittalNeg,
        /// <summary> Trunk names: positive axial is a turn to the left, positive lateral a bend to the right </summary>
        Axial_Left = AxialPos,
        /// <summary>
        /// Positive axial is a turn to the left, so a turn to the right is the negative axial
        /// direction.
        /// </summary>
        Axial_Right = AxialNeg,
        /// <summary>
        /// Positive lateral is a bend to the right for the trunk, so it maps onto the same value as
        /// LateralPos.
        /// </summary>
        Lateral_Right = LateralPos,
        /// <summary>
        /// A bend to the left is the opposite of Lateral_Right, so it shares the value of
        /// LateralNeg.
        /// </summary>
        Lateral_Left = LateralNeg,
        /// <summary> Flexion (forward bend) and extension (backward bend) </summary>
        Sagittal_Ventral = SagittalPos,
        /// <summary>
        /// A backward bend is the negative sagittal direction, the same value as SagittalNeg.
        /// </summary>
        Sagittal_Dorsal = SagittalNeg
    }
    /// <summary> This interface handles the range of motion (RoM) of an exercise and clips and scales the in- and output of an IMU. </summary>
    public interface IRoMProcessor {

        /// <summary> Maps a tilt and twist value, while clipping it to the exercise RoM and assures that 0 degree tilt is in the middle of the defined exercise RoM  </summary>
        /// <param name="tt"> Tilt and twist to map.  </param>
        /// <returns> Normalized tilt and twist values.</returns>
        TiltTwist ScaleToExerciseRoM(TiltTwist tt);
        /// <summary> Maps a quaternion to a tilt and twist value, while clipping it to the exercise RoM and assures that 0 degree tilt is in the middle of the defined exercise RoM. </summary>
        /// <param name="q"> Quaternion to map.  </param>
        /// <returns> Normalized tilt and twist values.</returns>
        TiltTwist ScaleToExerciseRoM(Quaternion q);
        /// <summary> Maps the normalized TiltTwist to RoM and assures that 0 degree of tilt is in the middle of the defined exercise RoM.  </summary>
        /// <param name="tt"> Normalized TiltTwist, twist value will not be scaled</param>
        /// <returns> TiltTwist in Degree </returns>
        TiltTwist ScaleToExerciseRoMInverted(TiltTwist tt);
        /// <summary> Maps the normalized quaternion to RoM and assures that 0 degree of tilt is in the middle of the defined exercise RoM.  </summary>
        /// <param name="q">Normalized quaternion</param>
        /// <returns> TiltTwist in Degree </returns>
        TiltTwist ScaleToExerciseRoMInverted(Quaternion q);
        /// <summary>Maps the unnormalized tilt and twist to RoM. Assures that 0 degree of tilt is in the middle of the defined exercise RoM. Sensitivity is considered for the scaling.  </summary>
        /// <param name="tt">unnormalized tilt and twist</param>
        /// <returns> TiltTwist in Degree </returns>
        TiltTwist ScaleUnscaledWithSensitivity(TiltTwist tt); 
        /// <summary> Sets the sensitivity for the IMUs based on the DDCFramework SensInputProcessing.cs. This method will not apply any values to the exercise. Call this method once to set the sensitivity and call ApplyValues to apply it \n
        /// Sensitivity of 200=0.5. Sensitivity of 10=2.</summary>
        /// <param name="s">Sensitivity value between [10 and 200] </param>
        void SetSensitivity(int s);
        /// <summary> Automatically applies the new RoM and sensitivity values to the exercie and does the calibration of the sensor. Throws an exception to inform the user whether the RomProcessor was properly initialised. </summary>
        void ApplyValues();
        /// <summary> User within protocol defined RoM the patient can train the exercise. Changes to UserRoM will not update the sensor! Use ApplyValues to synchronise both. </summary>
        RoM UserRoM { get; set; }
        /// <summary> This Rom is the range of motion the sensor is able to detect and is the absolute maximum. The user will not be able to train exceeding this limits. DO NOT SET THIS VALUE IF YOU ARE NOT A HARDWARE EXPERT. Changes to ClippingRoM will not update the sensor! Use ApplyValues to synchronise both. </summary>
        RoM ClippingRoM { get; set; }
        /// <summary> Control flatness of IMU Data. If set to True, the sensor will apply no scaling (applying the defined RoM), resulting in smoothed out data. If set to False, the sensor will apply scaling if UserRoM is within ClippingRoM.</summary>
        bool SmoothScaledData { get; set; }

    }
}
