// The player's typed commands (tick, call, get, show, key, quit): they stand in for a finger on the
// screen, walking C# properties and list indexes from the start's root context.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public class Commands
	{
		const float Frame = 1f / 30f;
		readonly Scene scene;
		readonly TextWriter output;

		public bool Quit { get; private set; }

		public Commands(Scene scene, TextWriter output)
		{
			this.scene = scene;
			this.output = output;
		}

		/// <summary>Runs one command line; an unknown command or path prints an error line.</summary>
		public void Run(string line)
		{
			var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return;
			try
			{
				switch (words[0])
				{
					case "tick": Tick(double.Parse(words[1], CultureInfo.InvariantCulture)); break;
					case "call": output.WriteLine(Call(words[1], words.Skip(2).ToArray())); break;
					case "get": output.WriteLine(Format(Resolve(words[1]))); break;
					case "show": Show(words.Length > 1 ? Resolve(words[1]) : scene.Root); break;
					case "key": EngineLoop.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1])); Tick(Frame); break;
					case "quit":
						EngineLoop.SendApplicationPause(true);
						Quit = true;
						break;
					default: output.WriteLine("error: unknown command " + words[0]); break;
				}
			}
			catch (Exception e)
			{
				if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
				output.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
			}
		}

		public void Tick(double seconds)
		{
			// Unlike Unity, where each frame's length comes from the clock, every frame here lasts
			// exactly 1/30 s and time passes only when a tick asks for it. The seconds are rounded
			// to whole frames, so tick 1 runs 30 frames and tick 0.01 runs none. A quit requested
			// during the tick skips the remaining frames.
			for (int frames = (int)Math.Round(seconds / Frame); frames > 0 && !Application.QuitRequested; frames--)
			{
				EngineLoop.RunFrame(Frame);
			}
		}

		public object Call(string path, string[] args)
		{
			int dot = path.LastIndexOf('.');
			object target = dot < 0 ? scene.Root : Resolve(path.Substring(0, dot));
			string name = path.Substring(dot + 1);
			if (target == null) throw new ArgumentException("null at " + path);
			// A finger reaches a context's commands and the scene's views and controls, never a model, manager or save.
			if (target is Slash.Unity.DataBind.Core.Data.Context ? name.StartsWith("set_") : !IsView(target))
				throw new InvalidOperationException(name + " on " + target.GetType().Name + " is no command of a context or member of a view");
			// Of the public instance methods with that name, the one with the fewest parameters
			// wins, as long as every parameter past the typed arguments is optional, a value type
			// or a params array. Those parameters get their default value, a new zero value or an
			// empty array.
			var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == name && m.GetParameters().Length >= args.Length
					&& m.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue || p.ParameterType.IsValueType || p.IsDefined(typeof(ParamArrayAttribute))))
				.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			if (method == null) throw new ArgumentException("no method " + name + " on " + target.GetType().Name);
			var parameters = method.GetParameters();
			var values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType)
					: parameters[i].HasDefaultValue ? parameters[i].DefaultValue
					: parameters[i].IsDefined(typeof(ParamArrayAttribute)) ? Array.CreateInstance(parameters[i].ParameterType.GetElementType(), 0)
					: Activator.CreateInstance(parameters[i].ParameterType);
			}
			var result = method.Invoke(target, values);
			return method.ReturnType == typeof(void) ? "ok" : Format(result);
		}

		/// <summary>A view or UI control of the scene: one the scene names (or one of a list it names), or a Selectable.</summary>
		bool IsView(object target) => target is UnityEngine.UI.Selectable
			|| scene.Views.Values.Any(view => view == target || view is IEnumerable list && list.Cast<object>().Contains(target));

		/// <summary>Walks a dotted path: a scene view's name first, else the root context.</summary>
		public object Resolve(string path)
		{
			var segments = path.Split('.');
			object current = scene.Root;
			int start = 0;
			if (scene.Views.TryGetValue(segments[0], out var view))
			{
				current = view;
				start = 1;
			}
			for (int i = start; i < segments.Length; i++)
			{
				if (current == null) throw new ArgumentException("null before " + segments[i] + " in " + path);
				current = Step(current, segments[i]);
			}
			return current;
		}

		static object Step(object current, string segment)
		{
			if (int.TryParse(segment, out int index))
			{
				if (current is IList list) return list[index];
				if (current is IEnumerable items) return items.Cast<object>().ElementAt(index);
			}
			var type = current.GetType();
			var property = type.GetProperty(segment, BindingFlags.Public | BindingFlags.Instance);
			if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(current);
			var field = type.GetField(segment, BindingFlags.Public | BindingFlags.Instance);
			if (field != null) return field.GetValue(current);
			throw new ArgumentException("no " + segment + " on " + type.Name);
		}

		void Show(object target)
		{
			if (target == null)
			{
				output.WriteLine("null");
				return;
			}
			foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
			{
				string value;
				try
				{
					value = Format(property.GetValue(target));
				}
				catch (Exception e)
				{
					value = "(" + (e.InnerException ?? e).GetType().Name + ")";
				}
				output.WriteLine(property.Name + " = " + value);
			}
		}

		static string Format(object value)
		{
			if (value == null) return "null";
			if (value is string s) return s;
			if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
			if (value is ICollection c) return value.GetType().Name + " (" + c.Count + ")";
			if (value is IEnumerable e) return value.GetType().Name + " (" + e.Cast<object>().Count() + ")";
			return value.ToString();
		}

		static object Convert(string text, Type type)
		{
			if (type == typeof(string)) return text;
			if (type.IsEnum) return Enum.Parse(type, text);
			return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
	}
}
