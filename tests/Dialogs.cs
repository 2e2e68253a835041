using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Answers the modal dialogs (message boxes and forms) that the code under test shows, so that
	/// a test runs the same path a user's click would, and records their texts.
	/// </summary>
	static class Dialogs
	{
		/// <summary>
		/// Runs action on this thread; each dialog it shows is handed to answer, which returns the
		/// result to close it with (null leaves it open for the next tick). Returns the texts shown.
		/// </summary>
		public static List<string> Run(Action action, Func<Form, string, DialogResult?> answer)
		{
			List<string> texts = new List<string>();
			HashSet<Form> before = new HashSet<Form>();
			foreach(Form f in Application.OpenForms) before.Add(f);
			using(Timer timer = new Timer())
			{
				timer.Interval = 50;
				timer.Tick += delegate {
					foreach(Form f in new List<Form>(Application.OpenForms.Count > 0 ? ToList(Application.OpenForms) : new List<Form>()))
					{
						if(before.Contains(f) || !f.Visible || !f.Modal) continue;
						string text = Text(f);
						DialogResult? r = answer(f, text);
						if(r == null) continue;
						texts.Add(text);
						f.DialogResult = r.Value;
						f.Close();
					}
				};
				timer.Start();
				action();
				timer.Stop();
			}
			return texts;
		}

		/// <summary>
		/// Answers every dialog with the same result.
		/// </summary>
		public static List<string> Run(Action action, DialogResult result = DialogResult.OK)
		{
			return Run(action, (f, t) => result);
		}

		static List<Form> ToList(FormCollection forms)
		{
			List<Form> l = new List<Form>();
			foreach(Form f in forms) l.Add(f);
			return l;
		}

		/// <summary>
		/// A message box's text, or a form's caption.
		/// </summary>
		public static string Text(Form f)
		{
			FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
			return fi != null ? fi.GetValue(f) as string : f.Text;
		}
	}
}
