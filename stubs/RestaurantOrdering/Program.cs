// Stand-in for RestaurantOrdering.exe, the companion app the restaurant plug-in starts hidden
// (another program, not in this repository): it only stays running until it is ended.
using System.Threading;

namespace RestaurantOrdering
{
    static class Program
    {
        static void Main()
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
