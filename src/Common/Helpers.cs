/*
 * Runs an action and prints any exception to the console instead of letting it propagate.
 */
using System;

namespace Dorderia.Merger.Code.Common
{
    internal static class Helpers
    {
        public static void Handle(Action a)
        {
            try
            {
                a();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }
    }
}
