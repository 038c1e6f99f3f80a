/*
 * Declares two event kinds, CheckLicense as 0 and AddUnit as 1.
 */
namespace SideCAR_Transcription_Service
{
    public enum EventType
    {
        CheckLicense = 0,
        AddUnit = 1
    }
}
