using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneBex.Services
{
    /// <summary>
    /// طابعات المطبخ والبار عبر الشبكة: بايتات ESC/POS خام على TCP (المنفذ 9100 عادةً).
    /// Failures are logged and give false; nothing is thrown to the caller.
    /// </summary>
    public class NetworkPrinterService
    {
        private const int SendTimeoutMs = 5000;

        /// <summary>True when a TCP connection opens within the timeout.</summary>
        public static async Task<bool> TestConnectionAsync(string ip, int port, int timeoutMs)
        {
            try
            {
                using var cts = new CancellationTokenSource(timeoutMs);
                using var client = new TcpClient();
                await client.ConnectAsync(ip, port, cts.Token);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Printer {ip}:{port} unreachable: {ex.Message}");
                return false;
            }
        }

        public static Task<bool> PrintTestTicketAsync(string ip, int port, string printerName)
        {
            return SendBytesAsync(ip, port, EscPosGenerator.GenerateTestSlip(printerName, $"{ip}:{port}"));
        }

        /// <summary>True when every byte went out.</summary>
        public static async Task<bool> SendBytesAsync(string ip, int port, byte[] bytes)
        {
            try
            {
                using var cts = new CancellationTokenSource(SendTimeoutMs);
                using var client = new TcpClient();
                await client.ConnectAsync(ip, port, cts.Token);
                await client.GetStream().WriteAsync(bytes, cts.Token);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error printing to {ip}:{port}: {ex.Message}");
                return false;
            }
        }
    }
}
