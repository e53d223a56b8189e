/*
 * Unit of work run through doWork, with an Aborted flag that can be read and set from outside.
 */
namespace MovieStudio.Classes
{
    public interface ItemPreviewResolverWorker
    {
        bool Aborted
        {
            get;
            set;
        }

        void doWork();
    }
}
