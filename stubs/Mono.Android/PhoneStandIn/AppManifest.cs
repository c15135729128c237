// Part of the Mono.Android stand-in: the installed app's AndroidManifest.xml (not an Android API).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace PhoneStandIn
{
    /// <summary>Package, version, permissions, meta-data and components, as the package manager reads them.</summary>
    internal sealed class AppManifest
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public string Package { get; private set; }

        public int VersionCode { get; private set; }

        public string VersionName { get; private set; }

        /// <summary>The application label (a string resource reference or a literal).</summary>
        public string Label { get; private set; }

        public List<string> RequestedPermissions { get; } = new List<string>();

        public Dictionary<string, object> MetaData { get; } = new Dictionary<string, object>();

        public List<ComponentInfo> Components { get; } = new List<ComponentInfo>();

        /// <summary>The activity with a MAIN action and LAUNCHER category.</summary>
        public ComponentInfo MainActivity => Components.FirstOrDefault(c => c.Kind == "activity"
            && c.Filters.Any(f => f.Actions.Contains("android.intent.action.MAIN") && f.Categories.Contains("android.intent.category.LAUNCHER")));

        public static AppManifest Load(string path, Assembly[] assemblies)
        {
            var root = XDocument.Load(path).Root;
            var manifest = new AppManifest
            {
                Package = (string)root.Attribute("package"),
                VersionCode = (int?)root.Attribute(AndroidNs + "versionCode") ?? 0,
                VersionName = (string)root.Attribute(AndroidNs + "versionName"),
            };

            foreach (var permission in root.Elements("uses-permission"))
            {
                // The package parser leaves out permissions whose maxSdkVersion is below the phone's (34).
                var maxSdk = (int?)permission.Attribute(AndroidNs + "maxSdkVersion");
                if (maxSdk == null || maxSdk >= 34)
                {
                    manifest.RequestedPermissions.Add((string)permission.Attribute(AndroidNs + "name"));
                }
            }

            var application = root.Element("application");
            if (application == null)
            {
                return manifest;
            }

            manifest.Label = (string)application.Attribute(AndroidNs + "label");
            foreach (var meta in application.Elements("meta-data"))
            {
                var value = (string)meta.Attribute(AndroidNs + "value");
                manifest.MetaData[(string)meta.Attribute(AndroidNs + "name")] = int.TryParse(value, out var number) ? number
                    : bool.TryParse(value, out var flag) ? flag : (object)value;
            }

            foreach (var element in application.Elements().Where(e => e.Name.LocalName != "meta-data"))
            {
                var name = (string)element.Attribute(AndroidNs + "name");
                var component = new ComponentInfo
                {
                    Kind = element.Name.LocalName,
                    Type = FindType(name, assemblies),
                    NoHistory = (bool?)element.Attribute(AndroidNs + "noHistory") ?? false,
                    Label = (string)element.Attribute(AndroidNs + "label"),
                    ParentActivityName = (string)element.Attribute(AndroidNs + "parentActivityName"),
                    Authorities = (string)element.Attribute(AndroidNs + "authorities"),
                    PathsResource = ((string)element.Elements("meta-data").FirstOrDefault()?.Attribute(AndroidNs + "resource"))?.Split('/').Last(),
                };
                foreach (var filter in element.Elements("intent-filter"))
                {
                    component.Filters.Add(new ManifestFilter(
                        filter.Elements("action").Select(a => (string)a.Attribute(AndroidNs + "name")).ToList(),
                        filter.Elements("category").Select(a => (string)a.Attribute(AndroidNs + "name")).ToList()));
                }

                manifest.Components.Add(component);
            }

            foreach (var component in manifest.Components.Where(c => c.ParentActivityName != null))
            {
                component.ParentActivity = FindType(component.ParentActivityName, assemblies);
            }

            return manifest;
        }

        public ComponentInfo FindComponent(Type type)
        {
            return type == null ? null : Components.FirstOrDefault(c => c.Type == type);
        }

        private static Type FindType(string name, Assembly[] assemblies)
        {
            return name == null ? null : assemblies?.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
        }
    }

    /// <summary>An activity, service, receiver or provider of the manifest.</summary>
    internal sealed class ComponentInfo
    {
        public string Kind { get; set; }

        /// <summary>The .NET type named by android:name, or null when the app's assemblies lack it.</summary>
        public Type Type { get; set; }

        public bool NoHistory { get; set; }

        public string Label { get; set; }

        public string ParentActivityName { get; set; }

        public Type ParentActivity { get; set; }

        public string Authorities { get; set; }

        public string PathsResource { get; set; }

        public List<ManifestFilter> Filters { get; } = new List<ManifestFilter>();
    }

    internal sealed class ManifestFilter
    {
        public ManifestFilter(List<string> actions, List<string> categories)
        {
            Actions = actions;
            Categories = categories;
        }

        public List<string> Actions { get; }

        public List<string> Categories { get; }

        /// <summary>The action is listed and every category of the intent is listed.</summary>
        public bool Matches(Android.Content.Intent intent)
        {
            return Actions.Contains(intent.Action) && intent.Categories.All(Categories.Contains);
        }
    }
}
