// Stand-in for the maker's Common library: the background worker the program creates for its folder parsers.
using System.ComponentModel;

namespace Common
{
    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}
