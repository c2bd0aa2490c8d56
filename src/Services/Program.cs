/*
 * Runs the main window only if no other process holds the named mutex. A second launch shows a
 * message instead.
 */
using System.Windows.Forms;
using System.ServiceModel;
using Quasalia.Services;
using System.ServiceModel.Description;

namespace Quasalia.Services
{
    class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main(string[] args)
        {
            using (System.Threading.Mutex m = new System.Threading.Mutex(false, "GsmModemService"))
            {
                // WaitOne(0) tests without blocking; ownership lasts while Application.Run blocks
                // and ends with the using block.
                if (m.WaitOne(0, false))
                {
                    Application.Run(new MainForm());
                }
                else
                {
                    MessageBox.Show("已经有一个短信猫服务程序在运行");
                }
            }
        }
    }
}
