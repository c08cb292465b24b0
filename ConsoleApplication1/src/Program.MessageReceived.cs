/*
 * Prints the text of every WebSocket message the console program's socket receives.
 */
using System;
using WebSocket4Net;

namespace ConsoleApplication1
{
    partial class Program
    {
        static void socket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
