using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Timer=System.Timers.Timer;


namespace TELREVIO.Manager.Controls.Wizard 
{
  /// <summary>
  /// Fixed-width panel, 165 pixels wide, docked down the left edge of a wizard.
  /// </summary>
  public sealed  class WizardSidebar : UserControl 
  {
      
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="WizardSidebar"/> class.
    /// </summary>
    public WizardSidebar()
    {
      Dock = DockStyle.Left;
      InitializeComponent();
      // Not selectable, so the panel never takes keyboard focus when tabbing.
      SetStyle(ControlStyles.Selectable, false);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // InitializeComponent never creates components, so in this code it stays null and this
      // branch is skipped.
      if (disposing && components != null)
      {
        components.Dispose();
      }             
      base.Dispose(disposing);
    }
    #endregion

    #region Non Public methods
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {     
      // WizardSidebar
      Name = "WizardSidebar";
      Size = new System.Drawing.Size(165, 320);

    }

    private System.ComponentModel.Container components = null;

    #endregion
  }
  
}
