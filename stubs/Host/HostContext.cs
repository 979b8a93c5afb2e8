// Stand-in for the host build tool's run of actions: the contexts, property store, variables and
// project objects it hands to actions, printing all that actions report. The real host is not
// available here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.CustomActionApi
{
    /// <summary>What the steps of one run share: variables, project objects and the output.</summary>
    public class HostSession : IProjectObjectService
    {
        private readonly List<IProjectObject> _objects = new List<IProjectObject>();

        public HostSession(TextWriter output)
        {
            Output = output;
        }

        public TextWriter Output { get; }

        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public bool StopSignalled { get; set; }

        public void RegisterObject(IProjectObject projectObject)
        {
            _objects.Add(projectObject);
        }

        public void UnRegisterObject(IProjectObject projectObject)
        {
            _objects.Remove(projectObject);
        }

        public bool IsDuplicateObject(string name, string category)
        {
            return AquireProjectObject(name, category) != null;
        }

        public IProjectObject AquireProjectObject(string name, string category)
        {
            return _objects.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase) && o.Category == category);
        }

        public void ReleaseObject(IProjectObject projectObject) { }

        /// <summary>Replaces each %NAME% that names a variable with its value.</summary>
        public string Expand(string text)
        {
            if (text == null)
                return string.Empty;
            return Regex.Replace(text, "%([^%]+)%", m => Variables.TryGetValue(m.Groups[1].Value, out var v) ? Convert.ToString(v) : m.Value);
        }

        /// <summary>Creates an action as the host does, public or not.</summary>
        public static object CreateAction(string assembly, string className)
        {
            var type = System.Reflection.Assembly.Load(assembly).GetType(className, true);
            return Activator.CreateInstance(type, true);
        }

        /// <summary>Runs one step: Loaded, Validate, then Execute (OnValidate, OnExecute for ICustomAction).</summary>
        public bool RunStep(object action, PropertyStore properties)
        {
            properties.SetDefaults(action.GetType());
            var context = new HostContext(this, properties);
            Output.WriteLine("== " + action.GetType().Name);
            bool result;
            try
            {
                if (action is StandardAction standard)
                {
                    standard.Host = context;
                    standard.Loaded();
                    standard.Validate();
                    result = context.ValidationErrors == 0 && standard.Execute();
                }
                else
                {
                    var custom = (ICustomAction)action;
                    result = custom.OnValidate(context) && context.ValidationErrors == 0 && custom.OnExecute(context);
                }
            }
            catch (Exception e)
            {
                Output.WriteLine("[Exception] " + e);
                result = false;
            }
            Output.WriteLine("== " + action.GetType().Name + (result ? " succeeded" : " failed"));
            return result;
        }
    }

    /// <summary>One step's execute, validate and design-time context.</summary>
    public class HostContext : ICustomActionExecuteContext, ICustomActionValidateContext, ICustomActionDesignTimeContext
    {
        private readonly HostSession _session;

        public HostContext(HostSession session, PropertyStore properties)
        {
            _session = session;
            PropertyStore = properties;
        }

        public PropertyStore PropertyStore { get; }

        public int ValidationErrors { get; private set; }

        public IPropertyStore Properties => PropertyStore;

        public bool IsStopSignalled => _session.StopSignalled;

        public IProjectObjectService ProjectObjectService => _session;

        public string DecryptString(string value)
        {
            return value;
        }

        public string ExpandExpression(string expression, bool quoteStrings)
        {
            return _session.Expand(expression);
        }

        public void SetVariable(string name, object value)
        {
            _session.Variables[name] = value;
            _session.Output.WriteLine("[Variable] " + name + " = " + value);
        }

        public void SendMessage(string message, MessageType type)
        {
            _session.Output.WriteLine("[" + type + "] " + message);
        }

        public void SendLogMessage(string message, StatusType type)
        {
            _session.Output.WriteLine("[" + type + "] " + message);
        }

        public void SendProgressMessage(string message, int percent)
        {
            _session.Output.WriteLine("[Progress " + percent + "%] " + message);
        }

        public void StartMessageGroup(string groupName)
        {
            _session.Output.WriteLine("[Group] " + groupName);
        }

        public void EndMessageGroup()
        {
            _session.Output.WriteLine("[End group]");
        }

        public void SendValidationErrorMessage(string field, string message)
        {
            ValidationErrors++;
            _session.Output.WriteLine("[Validation error] " + field + ": " + message);
        }
    }

    /// <summary>An action's property values: strings, integers, booleans and string lists.</summary>
    public class PropertyStore : IPropertyStore
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object Get(string name)
        {
            return _values.TryGetValue(name, out var value) ? value : null;
        }

        public PropertyStore Set(string name, object value)
        {
            _values[name] = value;
            return this;
        }

        /// <summary>Sets a property from a line "Name = text", "Name:int = 5", "Name:bool = true" or "Name:list = a; b".</summary>
        public void SetFromText(string line, bool keepExisting = false)
        {
            var at = line.IndexOf('=');
            var name = line.Substring(0, at).Trim();
            var value = line.Substring(at + 1).Trim();
            var kind = "";
            if (name.Contains(":"))
            {
                kind = name.Substring(name.IndexOf(':') + 1);
                name = name.Substring(0, name.IndexOf(':'));
            }
            if (keepExisting && _values.ContainsKey(name))
                return;
            Set(name, kind == "int" ? int.Parse(value)
                : kind == "bool" ? bool.Parse(value)
                : kind == "list" ? value.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList()
                : (object)value);
        }

        /// <summary>
        /// Fills in the properties a run leaves unset from the package's property definitions
        /// (ASSEMBLY.properties beside the assembly), as the host does from an action's definition.
        /// </summary>
        public void SetDefaults(Type action)
        {
            var file = Path.ChangeExtension(action.Assembly.Location, ".properties");
            if (!File.Exists(file))
                return;
            var applies = false;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("["))
                {
                    var sections = line.Trim('[', ']').Split(',').Select(s => s.Trim());
                    applies = sections.Any(s => s == "*" || s == action.Name);
                    continue;
                }
                if (applies)
                    SetFromText(line, true);
            }
        }

        public IProperty this[string AName] => new Property(this, AName);

        public string PropertyAsString(string Name)
        {
            return Convert.ToString(Get(Name)) ?? string.Empty;
        }

        public int get_PropertyAsInteger(string Name)
        {
            return Convert.ToInt32(Get(Name) ?? 0);
        }

        public void set_PropertyAsInteger(string Name, int Value)
        {
            Set(Name, Value);
        }

        public bool get_PropertyAsBoolean(string Name)
        {
            return Convert.ToBoolean(Get(Name) ?? false);
        }

        public void set_PropertyAsBoolean(string Name, bool Value)
        {
            Set(Name, Value);
        }

        public IStringsObject get_PropertyAsStrings(string Name)
        {
            if (!(Get(Name) is List<string> list))
                Set(Name, list = new List<string>());
            return new StringsObject(list);
        }

        private class Property : IProperty
        {
            private readonly PropertyStore _store;
            private readonly string _name;

            public Property(PropertyStore store, string name)
            {
                _store = store;
                _name = name;
            }

            public bool AsBoolean
            {
                get { return _store.get_PropertyAsBoolean(_name); }
                set { _store.Set(_name, value); }
            }
        }

        private class StringsObject : IStringsObject
        {
            private readonly List<string> _list;

            public StringsObject(List<string> list)
            {
                _list = list;
            }

            public int Count => _list.Count;

            public string get_ValuesFromIndex(int Index)
            {
                var item = _list[Index];
                return item.Substring(item.IndexOf('=') + 1);
            }

            public string this[int Index]
            {
                get { return _list[Index]; }
                set { _list[Index] = value; }
            }
        }
    }
}
