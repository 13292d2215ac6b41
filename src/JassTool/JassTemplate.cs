/*
 * Expands one template file into a copy per value type by plain text substitution. Init records
 * the placeholder markers and a list of type bindings. Precompile then reads the template,
 * produces one substituted copy of the whole text for each binding in the order the bindings were
 * added, joins the copies and writes them next to the input with ".jpc" appended. Init must run
 * before Precompile; with no bindings the output file is written empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JassTool
{
    public class JassTemplate
    {
        /// <summary>
        /// One row of substitution text. In mReplaceText the fields hold the markers to search for;
        /// in mBindings they hold what each marker becomes.
        /// </summary>
        private struct Binding
        {
            public string typeName;
            public string valueType;
            public string type;
            public string saveFunc;
            public string loadFunc;
            public string removeFunc;
            public string typeId;
            public string defaultValue;
        }
        
        private Binding mReplaceText = new Binding();
        private List<Binding> mBindings = new List<Binding>();

        /// <summary>
        /// Calling this twice on one instance appends a second copy of every binding, because
        /// mBindings is not cleared.
        /// </summary>
        public void Init()
        {
            // Init our "preset" Text replacement config
            mReplaceText = new Binding();
            mReplaceText.valueType = "<value_type>";
            mReplaceText.type = "<T>";
            mReplaceText.saveFunc = "<save_func>";
            mReplaceText.loadFunc = "<load_func>";
            mReplaceText.typeId = "<TYPE_ID>";
            mReplaceText.defaultValue = "<default>";
            mReplaceText.removeFunc = "<remove_func>";

            // Argument order is default value, JASS type, type suffix, save function, load
            // function, type id, remove function.
            CreateBinding("0", "integer", "Int", "SaveInteger", "LoadInteger", "TYPE_ID_INT", "RemoveSavedInteger");
            CreateBinding("0.0","real", "Real", "SaveReal", "LoadReal", "TYPE_ID_REAL", "RemoveSavedReal");
            CreateBinding("\"\"","string", "String", "SaveStr", "LoadStr", "TYPE_ID_STRING", "RemoveSavedString");
            CreateBinding("false","boolean", "Bool", "SaveBoolean", "LoadBoolean", "TYPE_ID_BOOL", "RemoveSavedBoolean");

            // Create Handle Types.
            CreateBinding("null","unit", "Unit", "SaveUnitHandle", "LoadUnitHandle", "TYPE_ID_UNIT", "RemoveSavedHandle");
            CreateBinding("null","effect", "Effect", "SaveEffectHandle", "LoadEffectHandle", "TYPE_ID_EFFECT", "RemoveSavedHandle");
            // "Object" uses integer storage: its value type and its save, load and remove
            // functions are the integer ones, while its default is "null".
            CreateBinding("null","integer", "Object", "SaveInteger", "LoadInteger", "TYPE_ID_OBJECT", "RemoveSavedInteger");
            CreateBinding("null","location", "Location", "SaveLocationHandle", "LoadLocationHandle", "TYPE_ID_LOCATION", "RemoveSavedHandle");
            CreateBinding("null", "rect", "Rect", "SaveRectHandle", "LoadRectHandle", "TYPE_ID_RECT", "RemoveSavedHandle");
            CreateBinding("null","timer", "Timer", "SaveTimerHandle", "LoadTimerHandle", "TYPE_ID_TIMER", "RemoveSavedHandle");
            CreateBinding("null", "trigger", "Trigger", "SaveTriggerHandle", "LoadTriggerHandle", "TYPE_ID_TRIGGER", "RemoveSavedHandle");
            CreateBinding("null", "quest", "Quest", "SaveQuestHandle", "LoadQuestHandle", "TYPE_ID_QUEST", "RemoveSavedHandle");
            CreateBinding("null", "item", "Item", "SaveItemHandle", "LoadItemHandle", "TYPE_ID_ITEM", "RemoveSavedHandle");
            CreateBinding("null", "texttag", "TextTag", "SaveTextTagHandle", "LoadTextTagHandle", "TYPE_ID_TEXTTAG", "RemoveSavedHandle");

            // Taken only when "object" is among the parsed arguments, so CmdLine.Parse must have
            // run first. These bindings map the save, load, id and remove markers to themselves,
            // so those markers stay in the List and Object copies; only value type, type name and
            // default are filled in.
            if (CmdLine.HasArg("object"))
            {
                // Create Object Types, these are defined in the an Object.j which must exist.
                CreateBinding("null", "hashtable", "List", "<save_func>", "<load_func>", "<TYPE_ID>", "<remove_func>");
                CreateBinding("null", "hashtable", "Object", "<save_func>", "<load_func>", "<TYPE_ID>", "<remove_func>");
            }
        }

        /// <summary>
        /// Replacements run in a fixed order on a fresh copy of the template for each binding. With
        /// the Int binding, "function &lt;T&gt;_Get takes nothing returns &lt;value_type&gt;"
        /// becomes "function Int_Get takes nothing returns integer". File errors are not caught
        /// here and reach the caller. Output for "Foo.j" goes to "Foo.j.jpc", replacing any earlier
        /// file.
        /// </summary>
        public void Precompile(string filename)
        {
            StringBuilder builder = new StringBuilder();
            string script = File.ReadAllText(filename);

            for (int i = 0; i < mBindings.Count; i++)
            {
                Binding b = mBindings[i];
                // Strings are immutable, so each binding starts again from the unmodified template
                // text.
                string temporary_script = script;
                
                temporary_script = temporary_script.Replace(mReplaceText.valueType, b.valueType);
                temporary_script = temporary_script.Replace(mReplaceText.type, b.type);
                temporary_script = temporary_script.Replace(mReplaceText.saveFunc, b.saveFunc);
                temporary_script = temporary_script.Replace(mReplaceText.loadFunc, b.loadFunc);
                temporary_script = temporary_script.Replace(mReplaceText.typeId, b.typeId);
                temporary_script = temporary_script.Replace(mReplaceText.defaultValue, b.defaultValue);
                temporary_script = temporary_script.Replace(mReplaceText.removeFunc, b.removeFunc);

                builder.Append(temporary_script);
            }

            File.WriteAllText(filename + ".jpc", builder.ToString());
        }

        /// <summary>
        /// valueType is stored twice, as typeName and as valueType.
        /// </summary>
        void CreateBinding(string defaultValue, string valueType, string type, string saveFunc, string loadFunc, string typeId, string removeFunc)
        {
            Binding bind = new Binding();
            bind.typeName = valueType;
            bind.valueType = valueType;
            bind.type = type;
            bind.saveFunc = saveFunc;
            bind.loadFunc = loadFunc;
            bind.typeId = typeId;
            bind.defaultValue = defaultValue;
            bind.removeFunc = removeFunc;

            mBindings.Add(bind);
        }

    }
}
