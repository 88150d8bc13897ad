using System.Windows.Forms;

namespace CyneTra.AI
{
    /// <summary>
    /// The start-up settings that Program.Main applies before the first form is made.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
