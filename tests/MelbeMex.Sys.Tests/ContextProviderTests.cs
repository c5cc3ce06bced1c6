/*
 * Checks dotted-path reads and writes through context providers. A Model built from a config group
 * registers each section's object by name and resolves each path segment through properties,
 * hashtable keys or nested providers, converting strings to the target type. A simple provider
 * falls back to its parent only on misses. The model service, started through the shared
 * ServicesList, serves registered models by name; the xUnit collection keeps these tests from
 * running in parallel with others that use ServicesList.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.ContextProvider;
using MelbeMex.Sys.IO.dBASE;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.Model;
using MelbeMex.Sys.Services.Storage;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    [Collection("ServicesList")]
    public class ContextProviderTests
    {
        [Fact]
        public void ModelFromConfigReadsAndWritesThroughRegisteredObjects()
        {
            Config.Config config = new Config.Config(SettingsFiles.Write(@"<configuration>
  <configSections><sectionGroup name='model'>
    <section name='files' type='MelbeMex.Sys.Services.Storage.FileSystemStorageProvider, MelbeMex.Sys' />
    <section name='raw' type='MelbeMex.Sys.Config.XmlConfigSectionHandler, MelbeMex.Sys' />
  </sectionGroup></configSections>
  <model><files BasePath='/srv/taxi' /><raw Depot='North' /></model>
</configuration>"));

            Model model = Model.CreateFromConfig(config, "model", null);
            Hashtable fares = new Hashtable();
            fares["zone"] = new dBASEFieldDescriptor();
            model.Register("fares", fares);
            model.Register("simple", new ContextProviderSimple());
            model["simple.driver"] = "Ann";
            // The string "4096" is converted to the integer BufferLowerLimit.
            model["files.BufferLowerLimit"] = "4096";
            // The path walks the hashtable key "zone" and then the Name property of the value
            // stored there. The next line writes a key the hashtable did not have.
            model["fares.zone.Name"] = "Z1";
            model["fares.flag"] = 5;
            // A path with no registered first segment is stored on the model itself, which
            // UnRegister removes later.
            model["top"] = "new";
            // An element's Value is null: the walk ends there, it doesn't start again at the top.
            model["raw.Value.top"] = "old";

            Assert.Equal("/srv/taxi", model["files.BasePath"]);
            Assert.Equal(4096, ((FileSystemStorageProvider)model["files"]).BufferLowerLimit);
            Assert.Equal("North", ((XmlNode)model["raw"]).Attributes["Depot"].Value);
            Assert.Equal("Z1", ((dBASEFieldDescriptor)fares["zone"]).Name);
            Assert.Equal(5, model["fares.flag"]);
            Assert.Equal("Ann", model["simple.driver"]);
            Assert.Equal("new", model["top"]);
            // Contains is true for members that exist but were never set, and false for unknown
            // members, keys or names. Reading an unknown member gives null rather than throwing.
            Assert.True(model.Contains("files.BufferUpperLimit") && model.Contains("fares.zone.Length") && model.Contains("simple.driver"));
            Assert.False(model.Contains("files.Nope") || model.Contains("fares.none") || model.Contains("nobody"));
            Assert.Null(model["files.Nope"]);

            model.UnRegister("top", null);
            Assert.False(model.Contains("top"));
            List<string> changes = new List<string>();
            model.Change += (provider, path) => changes.Add(path);
            model.RegisterChange("files.BasePath");
            // RegisterChange raises Change once, with the same path it was given.
            Assert.Equal(new[] { "files.BasePath" }, changes);
        }

        [Fact]
        public void SimpleProviderAsksItsChainOnlyOnMisses()
        {
            ContextProviderSimple parent = new ContextProviderSimple();
            parent["depot"] = "North";
            parent["fleet"] = 12;
            ContextProviderSimple child = new ContextProviderSimple(parent);
            child["depot"] = "South";
            IContextProvider changed = null;
            child.Change += (provider, path) => changed = provider;

            Assert.Equal("South", child["depot"]);
            Assert.Equal(12, child["fleet"]);
            // The child reads fleet through its parent, but Contains looks only at the child's own
            // values. A parent that is a plain empty Hashtable just gives null.
            Assert.False(child.Contains("fleet"));
            Assert.Null(new ContextProviderSimple(new Hashtable())["fleet"]);
            child.RegisterChange("depot");
            Assert.Same(child, changed);
        }

        /// <summary>
        /// A model a caller hands to the model service.
        /// </summary>
        private class VehicleModel : ProviderBaseClass, IModelProvider
        {
            /// <summary>
            /// The name passed to the base class is the first segment of this model's paths in the
            /// model service, such as "Vehicle.Speed".
            /// </summary>
            public VehicleModel() : base("Vehicle", "Test vehicle") { }
            public int Speed { get; set; }
            /// <summary>
            /// A public field, not only a property, can be walked by path; its dictionary keys act
            /// as the next segment.
            /// </summary>
            public Dictionary<string, string> Driver = new Dictionary<string, string>();
        }

        [Fact]
        public void ModelServiceServesRegisteredModelsByPath()
        {
            // The Services section names the type to create for ModelService. GetModelService then
            // returns that instance.
            ServicesList.Instance.Initialise(SettingsFiles.Load(
                "<configurations><configuration><section key='Services'><section key='ModelService'>" +
                "<add key='type' value='MelbeMex.Sys.Services.Model.ModelService' />" +
                "</section></section></configuration></configurations>").GetConfigSection("Services"));
            IModelService models = ModelService.GetModelService();
            VehicleModel vehicle = new VehicleModel();
            vehicle.Driver["Name"] = "Ann";
            List<object> senders = new List<object>();
            models.Change += (provider, path) => senders.Add(provider);

            models.RegisterModel(vehicle);
            // "42" is converted to the integer Speed, and "Name" is a key in the Driver
            // dictionary.
            models["Vehicle.Speed"] = "42";
            models["Vehicle.Driver.Name"] = "Bob";
            models.RegisterChange("Vehicle.Speed");

            Assert.Equal(42, vehicle.Speed);
            Assert.Equal(42, models["Vehicle.Speed"]);
            Assert.Equal("Bob", models["Vehicle.Driver.Name"]);
            Assert.True(models.Contains("Vehicle.Driver.Name"));
            Assert.False(models.Contains("Truck.Speed"));
            // Change fired once, and its sender is the service itself, not the vehicle model.
            Assert.Equal(new object[] { models }, senders);
        }
    }
}
