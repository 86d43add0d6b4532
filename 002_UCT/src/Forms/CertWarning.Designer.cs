namespace UCT.Forms
{
    partial class CertWarning
    {
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.Label questionLabel;
        private System.Windows.Forms.Button yesButton;
        private System.Windows.Forms.Button noButton;

        private void InitializeComponent()
        {
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.questionLabel = new System.Windows.Forms.Label();
            this.yesButton = new System.Windows.Forms.Button();
            this.noButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // descriptionLabel
            this.descriptionLabel.Location = new System.Drawing.Point(12, 12);
            this.descriptionLabel.Size = new System.Drawing.Size(400, 50);
            // questionLabel
            this.questionLabel.Location = new System.Drawing.Point(12, 70);
            this.questionLabel.Size = new System.Drawing.Size(400, 20);
            this.questionLabel.Text = "Do you want to connect anyway?";
            // yesButton
            this.yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.yesButton.Location = new System.Drawing.Point(236, 100);
            this.yesButton.Size = new System.Drawing.Size(80, 26);
            this.yesButton.Text = "Yes";
            // noButton
            this.noButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.noButton.Location = new System.Drawing.Point(326, 100);
            this.noButton.Size = new System.Drawing.Size(80, 26);
            this.noButton.Text = "No";
            // CertWarning
            this.AcceptButton = this.noButton;
            this.CancelButton = this.noButton;
            this.ClientSize = new System.Drawing.Size(424, 140);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.questionLabel);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.noButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
