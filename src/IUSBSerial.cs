using System.Threading.Tasks;

namespace Phoneword
{
    /// <summary>
    /// The USB serial port to the instrument, supplied by the platform through DependencyService.
    /// </summary>
    public interface IUSBSerial
    {
        Task Connect();
        bool IsConnected();
        void Disconnect();
        void Send(byte[] data);
        byte[] Receive();
        void ClearBuffer();
    }
}
