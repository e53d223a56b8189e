/*
 * Encoder contract with start and abort, the current phase, and events for progress and
 * completion, using delegate and enum types declared on ProjectEncoder.
 */
namespace MovieStudio.Classes
{
    public interface IProjectEncoder
    {
        event ProjectEncoder.FinishedEncodingCallbackEvent FinishedEncodingCallback;
        event ProjectEncoder.EncodingProgress VideoEncoderCallback;
        ProjectEncoder.EncoderPhase Phase
        {
            get;
        }

        void AbortEncoder();
        void StartEncoder();
    }
}
