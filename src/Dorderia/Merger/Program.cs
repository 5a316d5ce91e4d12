/*
 * Entry point: it creates an Application, passes it the command-line arguments, and disposes it
 * when Run returns or throws.
 */
namespace Dorderia.Merger
{
    using Dorderia.Merger.Code.UI;

    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (var application = new Application())
            {
                application.Run(args);
            }
        }
    }
}
