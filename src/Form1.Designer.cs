using System.Windows.Forms;

namespace twitrak
{
    partial class Form1
    {
        private void InitializeComponent()
        {
            propertyGrid1.Dock = DockStyle.Fill;
            propertyGrid1.PropertyValueChanged += propertyGrid1_PropertyValueChanged;
            labelTrack.Dock = DockStyle.Top;
            textStatus.Dock = DockStyle.Top;
            textStatus.ReadOnly = true;
            buttonAuthorize.Dock = DockStyle.Bottom;
            buttonAuthorize.Text = "Twitter認証";
            buttonAuthorize.Click += buttonAuthorize_Click;
            textPin.Dock = DockStyle.Bottom;
            buttonPin.Dock = DockStyle.Bottom;
            buttonPin.Text = "PIN入力";
            buttonPin.Click += buttonPin_Click;
            timerTweet.Tick += timerTweet_Tick;
            ClientSize = new System.Drawing.Size(400, 450);
            Controls.AddRange(new Control[] { propertyGrid1, buttonAuthorize, textPin, buttonPin, textStatus, labelTrack });
            Text = "twitrak";
            FormClosed += Form1_FormClosed;
        }

        internal PropertyGrid propertyGrid1 = new PropertyGrid();
        internal Label labelTrack = new Label();
        internal TextBox textStatus = new TextBox();
        internal Button buttonAuthorize = new Button();
        internal TextBox textPin = new TextBox();
        internal Button buttonPin = new Button();
        internal Timer timerTweet = new Timer();
    }
}
