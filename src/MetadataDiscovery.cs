/*
 * A dynamic bag keeps member values in a dictionary keyed by name. A custom type description
 * provider exposes one property, "TestProp", whose descriptor reads and writes that same
 * dictionary, so component-model consumers see the entry as an ordinary property. An MVC validator
 * provider builds data-annotation validators from the attributes TypeDescriptor reports for the
 * model instance. A metadata provider passes each request to its data-annotations base and returns
 * the result unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Web.Mvc;

namespace MetadataDiscovery
{
    public class MyPropertyBag : DynamicObject
    {
        /// <summary>
        /// Shared store for dynamic access and MyPropDescriptor. A value set as bag.TestProp lands
        /// under key "TestProp", where the descriptor's GetValue finds it.
        /// </summary>
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>
        /// Returns false for a name never set, so the dynamic binder reports a missing member
        /// instead of yielding null.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return Values.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Indexer assignment adds a new key or overwrites an existing one, so setting a member
            // twice keeps the last value.
            Values[binder.Name] = value;
            return true;
        }
    }

    public class MyTypeDescriptorProvider : TypeDescriptionProvider
    {
        /// <summary>
        /// Ignores both objectType and instance, so every query gets a new descriptor with the same
        /// fixed shape.
        /// </summary>
        public override ICustomTypeDescriptor GetTypeDescriptor(System.Type objectType, object instance)
        {
            return new MyTypeDescriptor();
        }

    }

    internal class MyTypeDescriptor : ICustomTypeDescriptor
    {
        public AttributeCollection GetAttributes()
        {
            return new AttributeCollection();
        }

        public string GetClassName()
        {
            return "MyClass";
        }

        public string GetComponentName()
        {
            throw new System.NotImplementedException();
        }

        public TypeConverter GetConverter()
        {
            return new TypeConverter();
        }

        public EventDescriptor GetDefaultEvent()
        {
            throw new System.NotImplementedException();
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            throw new System.NotImplementedException();
        }

        public object GetEditor(System.Type editorBaseType)
        {
            throw new System.NotImplementedException();
        }

        public EventDescriptorCollection GetEvents()
        {
            throw new System.NotImplementedException();
        }

        public EventDescriptorCollection GetEvents(System.Attribute[] attributes)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The property set is fixed to the single name "TestProp", whatever keys the bag actually
        /// holds.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(
                new PropertyDescriptor[] { 
                    new MyPropDescriptor(
                        new MyMemberDescriptior("TestProp"))});

        }

        public PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
        {
            // The attribute filter is ignored; callers get the same single property either way.
            return GetProperties();
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            throw new System.NotImplementedException();
        }
    }

    internal class MyMemberDescriptior : MemberDescriptor
    {
        /// <summary>
        /// Pass-through constructors; GetProperties uses only this name-only form.
        /// </summary>
        public MyMemberDescriptior(string name) : base(name) { }
        public MyMemberDescriptior(string name, System.Attribute[] attributes) : 
            base(name, attributes) { }
        public MyMemberDescriptior(MemberDescriptor descr) : base(descr) { }
        public MyMemberDescriptior(MemberDescriptor oldMemberDescriptor, System.Attribute[] newAttributes) :
            base(oldMemberDescriptor, newAttributes) { }
    }

    /// <summary>
    /// A property of a MyPropertyBag; its value is kept under its name in the bag.
    /// </summary>
    internal class MyPropDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Copies name and attributes from the given member descriptor. That name becomes the
        /// dictionary key used by GetValue and SetValue.
        /// </summary>
        public MyPropDescriptor(MemberDescriptor descr) : base(descr) { }

        public override System.Type ComponentType
        {
            get { return typeof(MyPropertyBag); }
        }

        public override System.Type PropertyType
        {
            get { return typeof(object); }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override object GetValue(object component)
        {
            object value;
            ((MyPropertyBag)component).Values.TryGetValue(Name, out value);
            return value;
        }

        public override void SetValue(object component, object value)
        {
            ((MyPropertyBag)component).Values[Name] = value;
        }

        /// <summary>
        /// Reports that the value cannot be reset, so callers checking this first never reach
        /// ResetValue.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Reports nothing to persist for this property on any component.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    public class TypeDescriptorModelValidationProvider : DataAnnotationsModelValidatorProvider
    {
        protected override System.Collections.Generic.IEnumerable<ModelValidator> GetValidators(ModelMetadata metadata, ControllerContext context, 
            System.Collections.Generic.IEnumerable<System.Attribute> attributes)
        {
            // Discards the attributes MVC supplied and copies those TypeDescriptor returns for the
            // model object itself. The base provider then creates validators from this list.
            var myAttrs =
                new List<System.Attribute>(TypeDescriptor.GetAttributes(metadata.Model).Cast<System.Attribute>());

            return base.GetValidators(metadata, context, myAttrs);
        }
    }

    public class InspectionModelMetadataProvider : DataAnnotationsModelMetadataProvider
    {
        public override ModelMetadata GetMetadataForProperty(System.Func<object> modelAccessor, System.Type containerType, string propertyName)
        {
            // Each override here returns the base metadata without changing it.
            ModelMetadata result = base.GetMetadataForProperty(modelAccessor, containerType, propertyName);
            return result;
        }

        public override System.Collections.Generic.IEnumerable<ModelMetadata> GetMetadataForProperties(object container, System.Type containerType)
        {
            return base.GetMetadataForProperties(container, containerType);
        }

        public override ModelMetadata GetMetadataForType(System.Func<object> modelAccessor, System.Type modelType)
        {
            ModelMetadata result = base.GetMetadataForType(modelAccessor, modelType);
            return result;
        }
    }
}
