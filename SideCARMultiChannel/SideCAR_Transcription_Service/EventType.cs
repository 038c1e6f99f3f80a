/*
 * Names two event kinds as integers, starting at zero.
 */
namespace SideCAR_Transcription_Service
{
    public enum EventType
    {
        CheckLicense = 0,
        /// <summary>
        /// Takes the value 1, one after CheckLicense.
        /// </summary>
        AddUnit,
    }
}
