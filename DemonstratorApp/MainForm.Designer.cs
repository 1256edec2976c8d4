namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp;

partial class MainForm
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
        panelButtons = new FlowLayoutPanel();
        buttonLoadSubmodels = new Button();
        buttonSelectExcel = new Button();
        buttonLoadData = new Button();
        buttonSaveDpp = new Button();
        buttonExportExcel = new Button();
        buttonHelp = new Button();
        labelFilePath = new Label();
        tabControlViews = new TabControl();
        tabPageProducts = new TabPage();
        treeViewProducts = new TreeView();
        tabPageTemplates = new TabPage();
        treeViewTemplates = new TreeView();
        statusStrip = new StatusStrip();
        statusLabel = new ToolStripStatusLabel();
        panelButtons.SuspendLayout();
        tabControlViews.SuspendLayout();
        tabPageProducts.SuspendLayout();
        tabPageTemplates.SuspendLayout();
        statusStrip.SuspendLayout();
        SuspendLayout();
        // 
        // panelButtons
        // 
        panelButtons.AutoSize = true;
        panelButtons.Controls.Add(buttonLoadSubmodels);
        panelButtons.Controls.Add(buttonSelectExcel);
        panelButtons.Controls.Add(buttonLoadData);
        panelButtons.Controls.Add(buttonSaveDpp);
        panelButtons.Controls.Add(buttonExportExcel);
        panelButtons.Controls.Add(buttonHelp);
        panelButtons.Controls.Add(labelFilePath);
        panelButtons.Dock = DockStyle.Top;
        panelButtons.Location = new Point(0, 0);
        panelButtons.Name = "panelButtons";
        panelButtons.Padding = new Padding(4);
        panelButtons.Size = new Size(900, 39);
        panelButtons.TabIndex = 0;
        // 
        // buttonLoadSubmodels
        // 
        buttonLoadSubmodels.AutoSize = true;
        buttonLoadSubmodels.Name = "buttonLoadSubmodels";
        buttonLoadSubmodels.TabIndex = 0;
        buttonLoadSubmodels.Text = "Load Submodels";
        buttonLoadSubmodels.Click += buttonLoadSubmodels_Click;
        // 
        // buttonSelectExcel
        // 
        buttonSelectExcel.AutoSize = true;
        buttonSelectExcel.Name = "buttonSelectExcel";
        buttonSelectExcel.TabIndex = 1;
        buttonSelectExcel.Text = "Select Excel File";
        buttonSelectExcel.Click += buttonSelectExcel_Click;
        // 
        // buttonLoadData
        // 
        buttonLoadData.AutoSize = true;
        buttonLoadData.Name = "buttonLoadData";
        buttonLoadData.TabIndex = 2;
        buttonLoadData.Text = "Load Data";
        buttonLoadData.Click += buttonLoadData_Click;
        // 
        // buttonSaveDpp
        // 
        buttonSaveDpp.AutoSize = true;
        buttonSaveDpp.Name = "buttonSaveDpp";
        buttonSaveDpp.TabIndex = 3;
        buttonSaveDpp.Text = "Save DPP";
        buttonSaveDpp.Click += buttonSaveDpp_Click;
        // 
        // buttonExportExcel
        // 
        buttonExportExcel.AutoSize = true;
        buttonExportExcel.Name = "buttonExportExcel";
        buttonExportExcel.TabIndex = 4;
        buttonExportExcel.Text = "Export Excel";
        buttonExportExcel.Click += buttonExportExcel_Click;
        // 
        // buttonHelp
        // 
        buttonHelp.AutoSize = true;
        buttonHelp.Name = "buttonHelp";
        buttonHelp.TabIndex = 5;
        buttonHelp.Text = "Help";
        buttonHelp.Click += buttonHelp_Click;
        // 
        // labelFilePath
        // 
        labelFilePath.AutoSize = true;
        labelFilePath.Margin = new Padding(8, 9, 3, 0);
        labelFilePath.Name = "labelFilePath";
        labelFilePath.TabIndex = 6;
        labelFilePath.Text = "No Excel file selected.";
        // 
        // tabControlViews
        // 
        tabControlViews.Controls.Add(tabPageProducts);
        tabControlViews.Controls.Add(tabPageTemplates);
        tabControlViews.Dock = DockStyle.Fill;
        tabControlViews.Name = "tabControlViews";
        tabControlViews.SelectedIndex = 0;
        tabControlViews.TabIndex = 1;
        // 
        // tabPageProducts
        // 
        tabPageProducts.Controls.Add(treeViewProducts);
        tabPageProducts.Name = "tabPageProducts";
        tabPageProducts.TabIndex = 0;
        tabPageProducts.Text = "Products View";
        // 
        // treeViewProducts
        // 
        treeViewProducts.Dock = DockStyle.Fill;
        treeViewProducts.Name = "treeViewProducts";
        treeViewProducts.TabIndex = 0;
        // 
        // tabPageTemplates
        // 
        tabPageTemplates.Controls.Add(treeViewTemplates);
        tabPageTemplates.Name = "tabPageTemplates";
        tabPageTemplates.TabIndex = 1;
        tabPageTemplates.Text = "Templates View";
        // 
        // treeViewTemplates
        // 
        treeViewTemplates.Dock = DockStyle.Fill;
        treeViewTemplates.Name = "treeViewTemplates";
        treeViewTemplates.TabIndex = 0;
        // 
        // statusStrip
        // 
        statusStrip.Items.AddRange(new ToolStripItem[] { statusLabel });
        statusStrip.Name = "statusStrip";
        statusStrip.TabIndex = 2;
        // 
        // statusLabel
        // 
        statusLabel.Name = "statusLabel";
        statusLabel.Text = "Ready.";
        // 
        // MainForm
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(900, 600);
        Controls.Add(tabControlViews);
        Controls.Add(panelButtons);
        Controls.Add(statusStrip);
        Name = "MainForm";
        Text = "Mnestix ETL Demonstrator";
        panelButtons.ResumeLayout(false);
        panelButtons.PerformLayout();
        tabControlViews.ResumeLayout(false);
        tabPageProducts.ResumeLayout(false);
        tabPageTemplates.ResumeLayout(false);
        statusStrip.ResumeLayout(false);
        statusStrip.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private FlowLayoutPanel panelButtons;
    private Button buttonLoadSubmodels;
    private Button buttonSelectExcel;
    private Button buttonLoadData;
    private Button buttonSaveDpp;
    private Button buttonExportExcel;
    private Button buttonHelp;
    private Label labelFilePath;
    private TabControl tabControlViews;
    private TabPage tabPageProducts;
    private TreeView treeViewProducts;
    private TabPage tabPageTemplates;
    private TreeView treeViewTemplates;
    private StatusStrip statusStrip;
    private ToolStripStatusLabel statusLabel;
}
