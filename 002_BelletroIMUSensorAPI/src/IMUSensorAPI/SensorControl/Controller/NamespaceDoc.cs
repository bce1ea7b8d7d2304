namespace Belletro.IMUSensorAPI.SensorControl
{
    namespace Controller
    {
        /// <summary>
        /// This namespace documentation just exists here because we need one empty cs file in tag IMU_SDK_API_XX.XX.XX.XX to be able to create Doxygen docs.
        /// </summary>
        class NamespaceDoc
        { }
    }
}
