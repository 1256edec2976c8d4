namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp.Results;

partial class UploadResultsForm
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        treeViewResults = new TreeView();
        SuspendLayout();
        // 
        // treeViewResults
        // 
        treeViewResults.Dock = DockStyle.Fill;
        treeViewResults.Location = new Point(0, 0);
        treeViewResults.Name = "treeViewResults";
        treeViewResults.Size = new Size(800, 450);
        treeViewResults.TabIndex = 0;
        // 
        // UploadResultsForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(800, 450);
        Controls.Add(treeViewResults);
        Name = "UploadResultsForm";
        Text = "UploadResultsForm";
        Load += UploadResultsForm_Load;
        ResumeLayout(false);
    }

    #endregion

    private TreeView treeViewResults;
}
