using Belletro.Common.KinematicMath;
using Belletro.IMUSensorAPI.RoM;
using Xunit;

namespace Valedo.Tests.IMUSensorAPI
{
    /// <summary>
    /// Output runs 0 to 1 with 0.5 at neutral. Each direction is scaled by the smaller of the user
    /// and clipping range for that side.
    /// </summary>
    public class RoMProcessorTests
    {
        // Clipping (trunk defaults of the facade) F60 E10 R30 L30 Ax50; the user's RoM F80 E20 R20 L30 AxL40 AxR50.
        [Theory]
        [InlineData(30, 0, 0, 0.75, 0.5, 0.5)]    // flexion: the user's 80 is past the clipping 60, so 60 scales
        [InlineData(90, 0, 0, 1, 0.5, 0.5)]       // past the range: capped at 1
        [InlineData(-5, 0, 0, 0.25, 0.5, 0.5)]    // extension: clipping 10 scales
        [InlineData(0, 10, 0, 0.5, 0.75, 0.5)]    // + lateral is right: the user's 20 scales
        [InlineData(0, -15, 0, 0.5, 0.25, 0.5)]   // - lateral is left: 30
        [InlineData(0, 0, 20, 0.5, 0.5, 0.75)]    // + axial is left: the user's 40 scales
        [InlineData(0, 0, -50, 0.5, 0.5, 0)]      // - axial is right: 50, floored at 0
        public void ScalesToTheSmallerOfUserAndClippingRoM(float sagittal, float lateral, float axial, float expSagittal, float expLateral, float expAxial)
        {
            var processor = new RoMProcessor
            {
                ClippingRoM = new RoM { Flexion = 60, Extension = 10, LateralRight = 30, LateralLeft = 30, AxialRight = 50, AxialLeft = 50 },
                UserRoM = new RoM { Flexion = 80, Extension = 20, LateralRight = 20, LateralLeft = 30, AxialRight = 50, AxialLeft = 40 },
                SmoothScaledData = false
            };
            // Must run before scaling so the ranges set above take effect.
            processor.ApplyValues();

            // Example: flexion 30 over range 60 gives 0.5 + 0.5 × 30/60 = 0.75.
            var scaled = processor.ScaleToExerciseRoM(new TiltTwist(sagittal, lateral, axial));

            Assert.Equal(expSagittal, scaled.Sagittal, 3);
            Assert.Equal(expLateral, scaled.Lateral, 3);
            Assert.Equal(expAxial, scaled.Axial, 3);
        }
    }
}
