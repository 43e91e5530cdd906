using System;
using System.Text;

namespace NorleRio
{
    public static class myEncoder
    {
        // the stored CypherData setting is Base64 of the UTF-8 password
        public static string Decrypt(string data)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }
    }
}
