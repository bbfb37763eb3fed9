/*
 * Entry point that passes the first command-line argument to Upo.SprawdzStatus and shows any error
 * text it returns in a message box.
 */
using System.Linq;
using System.Windows.Forms;

namespace landalor
{
    class Program
    {
        static void Main(string[] args)
        {
            if (!args.Any())
                MessageBox.Show("Nie podano nazwy pliku w parametrze", "Błąd");
            else
            {
                var errorMsg = Upo.SprawdzStatus(args[0]);

                if (errorMsg != null)
                    MessageBox.Show(errorMsg, "Błąd");
            }
        }
    }
}
