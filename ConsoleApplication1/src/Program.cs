using System;
using WebSocket4Net;

namespace ConsoleApplication1
{
    partial class Program
    {
        static void Main(string[] args)
        {
            var url = "ws://localhost:8080/service-live/order/dynamic-list";
            var socket = new WebSocket(url);
            // Handlers are attached before Open so no event raised during the connection is
            // missed.
            socket.MessageReceived += socket_MessageReceived;
            socket.Error += socket_Error;
            socket.Open();
            // Blocking on a key press keeps the process alive while the socket works in the
            // background.
            Console.ReadKey();
        }

        static void socket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            // Only the exception message is printed.
            Console.WriteLine(e.Exception.Message);
        }
    }
}
