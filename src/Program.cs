/*
 * Starts the tool by running mainForm's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace CANEthernet_Flash_Tool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new mainForm());
        }
    }
}
