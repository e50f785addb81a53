/*
 * Fix quality codes for the GGA sentence, which writes each member's integer value into its field.
 */
namespace Bravetec.Commons.GPS.NMEA
{
    public enum FixQuality
    {
        Invalid = 0,
        GpsFix = 1, // SPS
        DgpsFix = 2,
        PpsFix = 3,
        RealTimeKinematic = 4,
        FloatRtk = 5,
        DeadReckoning = 6,
        ManualInputMode = 7,
        SimualtionMode = 8
    }
}
