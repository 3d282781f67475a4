using System.Net;

namespace EngineOnline.Engine
{
    public static class EndPointExtensions
    {
        /// <summary>
        /// The address part of an IP end point as text (the ENet socket connects by address string);
        /// null for any other kind of end point.
        /// </summary>
        public static string GetIp(this EndPoint endPoint)
        {
            var address = (endPoint as IPEndPoint)?.Address;
            if (address != null && address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            return address?.ToString();
        }
    }
}
