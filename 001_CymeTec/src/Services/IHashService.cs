/*
 * Contract for generating a hash key and starting an SMS retriever receiver.
 */
namespace CymeTec.Services
{
    public interface IHashService
    {
        string GenerateHashkey();
        void StartSMSRetrieverReceiver();
    }
}
