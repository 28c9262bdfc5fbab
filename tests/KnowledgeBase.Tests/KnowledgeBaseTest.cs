using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using KBWindowsApp;
using Xunit;

// Config reads its settings from the current folder, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KnowledgeBase.Tests
{
	/// <summary>
	/// Each test runs in a new folder of its own, which holds the settings file, and reaches the
	/// forms' controls and handlers by name, as a user reaches them by clicking.
	/// </summary>
	public abstract class KnowledgeBaseTest : IDisposable
	{
		protected readonly string Folder;
		private readonly string oldFolder;
		private readonly List<Form> forms = new List<Form>();

		protected KnowledgeBaseTest()
		{
			oldFolder = Directory.GetCurrentDirectory();
			Folder = Path.Combine(Path.GetTempPath(), "kbtest-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			Directory.SetCurrentDirectory(Folder);
		}

		// A form that is never disposed runs its Dispose from the finalizer, where the forms that
		// show their owner again fail: every form of a test is disposed at its end, the newest
		// first, together with the windows that the program opened, and each after the forms
		// that it owns.
		public void Dispose()
		{
			for (int pass = 0; pass < 3; pass++)
			{
				List<Form> open = new List<Form>(forms);
				foreach (Form form in Application.OpenForms)
					open.Add(form);
				open.Reverse();
				forms.Clear();
				foreach (Form form in open)
					DisposeWithOwnedForms(form);
			}
			Directory.SetCurrentDirectory(oldFolder);
			try { Directory.Delete(Folder, true); }
			catch (IOException) { }
		}

		private static void DisposeWithOwnedForms(Form form)
		{
			foreach (Form owned in form.OwnedForms)
				DisposeWithOwnedForms(owned);
			if (!form.IsDisposed)
				form.Dispose();
		}

		// the knowledge-base file as the program names it, with a backslash before its name
		protected string KbFile
		{
			get { return Folder + "\\infoBox.xml"; }
		}

		protected T Track<T>(T form) where T : Form
		{
			forms.Add(form);
			return form;
		}

		protected void UseLocalFile()
		{
			new Config().SetVariables(true, KbFile);
		}

		protected static T Field<T>(object target, string name)
		{
			return (T)FindField(target.GetType(), name).GetValue(target);
		}

		protected static object Call(object target, string name, params object[] args)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (method.Name == name && method.GetParameters().Length == args.Length)
						return method.Invoke(target, args);
				}
			}
			throw new MissingMethodException(target.GetType().Name, name);
		}

		protected static void Click(object form, string handler)
		{
			Call(form, handler, null, EventArgs.Empty);
		}

		private static FieldInfo FindField(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (field != null)
					return field;
			}
			throw new MissingFieldException(name);
		}
	}
}
