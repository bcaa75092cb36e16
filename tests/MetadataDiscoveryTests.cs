/*
 * These xUnit tests fix how a MyPropertyBag appears through TypeDescriptor, MVC model metadata and
 * MVC validation. The static constructor registers the descriptor provider once, and one test
 * replaces the global validator list. All the tests therefore share process-wide state and run
 * serially. They show that TestProp lives in the bag's dynamic store and reads as null through the
 * descriptor when unset. They also show that validation rules come from attributes attached to the
 * stored value instance, not from declared properties.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using MetadataDiscovery;
using Microsoft.CSharp.RuntimeBinder;
using Xunit;

// The tests change static registrations (TypeDescriptor, MVC providers).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetadataDiscovery.Tests
{
    public class MetadataDiscoveryTests
    {
        /// <summary>
        /// Runs once, before any test in the class queries TypeDescriptor; the registration then
        /// stays for the rest of the process.
        /// </summary>
        static MetadataDiscoveryTests()
        {
            TypeDescriptor.AddProvider(new MyTypeDescriptorProvider(), typeof(MyPropertyBag));
        }

        [Fact]
        public void TypeDescriptorReportsMyClassWithTestPropKeptInTheBag()
        {
            dynamic bag = new MyPropertyBag();
            bag.TestProp = "set on the bag";
            object component = bag;

            Assert.Equal("MyClass", TypeDescriptor.GetClassName(component));
            // The bag reports no class attributes, and its converter is the plain TypeConverter
            // base.
            Assert.Empty(TypeDescriptor.GetAttributes(component));
            Assert.IsType<TypeConverter>(TypeDescriptor.GetConverter(component));
            PropertyDescriptor prop = Assert.Single(TypeDescriptor.GetProperties(component).Cast<PropertyDescriptor>());
            Assert.Equal("TestProp", prop.Name);
            Assert.Equal("set on the bag", prop.GetValue(component));
            // Filtering by Browsable(true) still returns TestProp, so the descriptor passes that
            // attribute filter.
            var filtered = TypeDescriptor.GetProperties(component, new Attribute[] { BrowsableAttribute.Yes });
            Assert.Equal("TestProp", Assert.Single(filtered.Cast<PropertyDescriptor>()).Name);

            // A write through the descriptor lands in the same store the dynamic member reads.
            prop.SetValue(component, "set on the descriptor");
            Assert.Equal("set on the descriptor", (string)bag.TestProp);
        }

        [Fact]
        public void UnsetMemberThrowsOnTheBagAndIsNullThroughTheDescriptor()
        {
            dynamic bag = new MyPropertyBag();
            // Reading an unset member dynamically throws, while the descriptor returns null for
            // the same member.
            Assert.Throws<RuntimeBinderException>(() => { object value = bag.TestProp; });
            Assert.Null(TypeDescriptor.GetProperties((object)bag)["TestProp"].GetValue(bag));
        }

        [Fact]
        public void MetadataHoldsTestPropWithTheBagsValue()
        {
            dynamic bag = new MyPropertyBag();
            bag.TestProp = "value";
            var provider = new InspectionModelMetadataProvider();

            ModelMetadata metadata = provider.GetMetadataForType(() => bag, typeof(MyPropertyBag));
            ModelMetadata prop = Assert.Single(metadata.Properties);
            Assert.Equal("TestProp", prop.PropertyName);
            Assert.Equal("value", prop.Model);
            // Here the accessor returns the value directly, and Model is exactly that value.
            Assert.Equal("value", provider.GetMetadataForProperty(() => "value", typeof(MyPropertyBag), "TestProp").Model);
        }

        public class Annotated
        {
            [StringLength(1)]
            public string Name { get; set; }
        }

        [Fact]
        public void ValidatorsComeFromTheAttributesOfTheValue()
        {
            // Resets the global list so only the TypeDescriptor-based provider supplies
            // validators.
            ModelValidatorProviders.Providers.Clear();
            ModelValidatorProviders.Providers.Add(new TypeDescriptorModelValidationProvider());
            var provider = new InspectionModelMetadataProvider();
            // Builds metadata from the runtime type and collects every result; the container is
            // null for a top-level model.
            Func<object, ModelValidationResult[]> validate = model => ModelValidator.GetModelValidator(
                provider.GetMetadataForType(() => model, model.GetType()), new ControllerContext()).Validate(null).ToArray();

            dynamic bag = new MyPropertyBag();
            string tooLong = new string('x', 8);
            // Eight characters exceed the maximum of five, so tagging this instance yields one
            // error on TestProp.
            TypeDescriptor.AddAttributes(tooLong, new StringLengthAttribute(5));
            bag.TestProp = tooLong;
            Assert.Equal("TestProp", Assert.Single(validate(bag)).MemberName);

            // A new string with the same content carries no attributes, so the rule follows the
            // instance, not the text.
            bag.TestProp = new string('x', 8);
            Assert.Empty(validate(bag));
            Assert.Empty(validate(new MyPropertyBag()));
            // StringLength(1) declared on Name is ignored even with eight characters, so declared
            // property attributes are not consulted.
            Assert.Empty(validate(new Annotated { Name = new string('x', 8) }));
        }
    }
}
