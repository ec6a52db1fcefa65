using System;
using System.Windows.Forms;

namespace ClientSetup
{
    public partial class Form1 : Form
    {
        public class configClass
        {
            public string ClientName;
            public string ClientText;
            public string StartExe;
            public string version;
        }

        public static configClass tjson = new configClass
        {
            ClientName = api_static.ClientName
            ,
            ClientText = api_static.ClientText
            ,
            StartExe = api_static.StartExe
            ,
            version = ""
        };

        public Form1()
        {
            InitializeComponent();
            this.Text = tjson.ClientText;
        }
    }
}
