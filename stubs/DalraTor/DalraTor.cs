// Stand-in for the DalraTor MBA Prep Courseware application, the other program that VelbeTia
// patches and relaunches: a small window that shows the arguments it was started with.
using System;
using System.Windows.Forms;

class DalraTor
{
	[STAThread]
	static void Main(string[] args)
	{
		Form oForm = new Form();
		oForm.Text = "DalraTor MBA Prep Courseware";
		Label oLabel = new Label();
		oLabel.Dock = DockStyle.Fill;
		oLabel.Text = "Started with arguments: " + string.Join(" ", args);
		oForm.Controls.Add(oLabel);
		Application.Run(oForm);
	}
}
