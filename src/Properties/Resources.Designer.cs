namespace TCPUDP.Properties
{
    /// <summary>
    /// Strongly typed access to Properties/Resources.resx: one property a resource.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("TCPUDP.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap CreateConn
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("CreateConn", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Server
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Server", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap start
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("start", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Stop
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Stop", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap DelServer
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DelServer", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap connect
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("connect", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap DisConnect
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DisConnect", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap DisConnectAll
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DisConnectAll", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap DelClient
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DelClient", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap DelAllClient
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DelAllClient", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Exit
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Exit", resourceCulture);
            }
        }

        internal static System.Drawing.Icon StartI
        {
            get
            {
                return (System.Drawing.Icon)ResourceManager.GetObject("StartI", resourceCulture);
            }
        }

        internal static System.Drawing.Icon StopI
        {
            get
            {
                return (System.Drawing.Icon)ResourceManager.GetObject("StopI", resourceCulture);
            }
        }

        internal static System.Drawing.Icon ErrorI
        {
            get
            {
                return (System.Drawing.Icon)ResourceManager.GetObject("ErrorI", resourceCulture);
            }
        }
    }
}
