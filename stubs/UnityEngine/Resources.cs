// Stand-in for the Unity engine (UnityEngine): Resources.Load of the JSON data assets in src/Resources, and blank art placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Material : Object { }
    public class Mesh : Object { }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    // An asset is Resources/<path>.json: its properties fill the serialized fields of the same names. A field that
    // references another asset holds that asset's path; art that has no file gets a blank placeholder of that name.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        private static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            // The cache is keyed by path alone, so loading the same path again as another type
            // returns the object made the first time, and the generic form then gives null.
            // Unity's Resources.Load looks for an asset of the requested type instead.
            if (loaded.TryGetValue(path, out var asset))
                return asset;
            var file = Path.Combine(Folder, path + ".json");
            if (!File.Exists(file))
                return null;
            if (type == typeof(TextAsset))
                asset = new TextAsset { text = File.ReadAllText(file) };
            else
                asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(path);
            loaded[path] = asset;
            if (asset is ScriptableObject)
            {
                using (var json = JsonDocument.Parse(File.ReadAllText(file)))
                    Fill(asset, json.RootElement);
                PlayerLoop.Send(asset, "Awake");
                PlayerLoop.Send(asset, "OnEnable");
            }
            return asset;
        }

        private static void Fill(object target, JsonElement json)
        {
            foreach (var field in Serialization.Fields(target.GetType()))
                if (json.TryGetProperty(field.Name, out var value))
                    field.SetValue(target, Read(value, field.FieldType));
        }

        private static object Read(JsonElement json, Type type)
        {
            if (json.ValueKind == JsonValueKind.Null)
                return null;
            if (type == typeof(string))
                return json.GetString();
            if (type == typeof(bool))
                return json.GetBoolean();
            if (type == typeof(int))
                return json.GetInt32();
            if (type == typeof(float))
                return json.GetSingle();
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
            if (type == typeof(Color))
                return ColorUtility.TryParseHtmlString(json.GetString(), out var color) ? color : Color.white;
            if (type == typeof(Vector2))
                return new Vector2(json[0].GetSingle(), json[1].GetSingle());
            if (type == typeof(Vector2Int))
                return new Vector2Int(json[0].GetInt32(), json[1].GetInt32());
            if (type.IsArray)
            {
                var items = json.EnumerateArray().ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (var i = 0; i < items.Length; i++)
                    array.SetValue(Read(items[i], type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in json.EnumerateArray())
                    list.Add(Read(item, type.GetGenericArguments()[0]));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type))
                return Load(json.GetString(), type) ?? Placeholder(json.GetString(), type);
            var instance = Activator.CreateInstance(type, true);
            Fill(instance, json);
            return instance;
        }

        private static Object Placeholder(string name, Type type)
        {
            var placeholder = (Object)Activator.CreateInstance(type, true);
            placeholder.name = name;
            return placeholder;
        }
    }
}
