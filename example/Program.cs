/*
 * Wires the library's descriptor, metadata and validator providers into the static registries,
 * then, for each command-line argument, stores the argument as TestProp on a dynamic
 * MyPropertyBag. It tags that string instance with Required and StringLength(5), then prints the
 * class name, descriptor properties, metadata properties and validation errors. The registrations
 * must come before the loop, because every query inside it reads those registries.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace MetadataDiscovery.Example
{
    public static class Program
    {
        /// <summary>
        /// Registers the library's classes as an MVC application's start would, then shows what
        /// TypeDescriptor, the model metadata and the validators report for one bag per argument.
        /// </summary>
        public static void Main(string[] args)
        {
            // Attaches the custom descriptor to the bag type, so TypeDescriptor reports the class
            // as MyClass with a TestProp property.
            TypeDescriptor.AddProvider(new MyTypeDescriptorProvider(), typeof(MyPropertyBag));
            ModelMetadataProviders.Current = new InspectionModelMetadataProvider();
            // Clearing the list leaves validators coming only from the provider added next.
            ModelValidatorProviders.Providers.Clear();
            ModelValidatorProviders.Providers.Add(new TypeDescriptorModelValidationProvider());

            foreach (string arg in args)
            {
                dynamic bag = new MyPropertyBag();
                bag.TestProp = arg;
                // The attributes go on this particular string instance; an eight-character
                // argument such as "abcdefgh" then reports one error on TestProp.
                TypeDescriptor.AddAttributes(arg, new RequiredAttribute(), new StringLengthAttribute(5));
                // Typed as object, the calls below bind at compile time rather than through the
                // dynamic binder.
                object model = bag;

                Console.WriteLine("\"{0}\": class {1}", arg, TypeDescriptor.GetClassName(model));
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(model))
                    Console.WriteLine("  property {0} = \"{1}\"", property.Name, property.GetValue(model));

                ModelMetadata metadata = ModelMetadataProviders.Current.GetMetadataForType(() => model, typeof(MyPropertyBag));
                foreach (ModelMetadata property in metadata.Properties)
                    Console.WriteLine("  metadata {0} ({1}) = \"{2}\"", property.PropertyName, property.ModelType, property.Model);

                bool valid = true;
                // Null is passed as the container because the bag is the top-level model; any
                // result clears the valid flag.
                foreach (ModelValidationResult result in ModelValidator.GetModelValidator(metadata, new ControllerContext()).Validate(null))
                {
                    valid = false;
                    Console.WriteLine("  error {0}: {1}", result.MemberName, result.Message);
                }
                if (valid)
                    Console.WriteLine("  valid");
            }
        }
    }
}
