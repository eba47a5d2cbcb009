// Stand-in for ServiceStack.OrmLite's model metadata: what DataHelper reads of a table's class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ServiceStack.DataAnnotations
{
    /// <summary>
    /// Names the table of a class, or the column of a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class AliasAttribute : Attribute
    {
        public string Name { get; private set; }

        public AliasAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Marks the primary key property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a key whose value the database gives on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a foreign key and the class of the table it refers to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferencesAttribute : Attribute
    {
        public Type Type { get; private set; }

        public ReferencesAttribute(Type type)
        {
            Type = type;
        }
    }
}

namespace ServiceStack.OrmLite
{
    using ServiceStack.DataAnnotations;

    /// <summary>
    /// The table of a class: its name, alias, columns and primary key.
    /// </summary>
    public class ModelDefinition
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public List<FieldDefinition> FieldDefinitions { get; set; }
        public FieldDefinition PrimaryKey { get; set; }

        /// <summary>
        /// The name the table has in the database: the alias where one is given.
        /// </summary>
        internal string TableName
        {
            get { return string.IsNullOrEmpty(Alias) ? Name : Alias; }
        }

        internal static ModelDefinition For(Type type)
        {
            var alias = type.GetCustomAttribute<AliasAttribute>();
            var definition = new ModelDefinition
            {
                Name = type.Name,
                Alias = alias == null ? null : alias.Name,
                FieldDefinitions = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite)
                    .Select(p => new FieldDefinition(p))
                    .ToList()
            };
            definition.PrimaryKey = definition.FieldDefinitions.FirstOrDefault(f => f.IsPrimaryKey)
                ?? definition.FieldDefinitions.FirstOrDefault(f => string.Equals(f.Name, "Id", StringComparison.OrdinalIgnoreCase))
                ?? definition.FieldDefinitions.FirstOrDefault();
            return definition;
        }
    }

    /// <summary>
    /// The definition of a class, made once.
    /// </summary>
    public static class ModelDefinition<T>
    {
        public static ModelDefinition Definition { get; } = ModelDefinition.For(typeof(T));
    }

    /// <summary>
    /// One column: a property of the class.
    /// </summary>
    public class FieldDefinition
    {
        private readonly PropertyInfo m_Property;

        public string Name { get { return m_Property.Name; } }
        public string FieldName { get; private set; }
        public Type FieldType { get { return m_Property.PropertyType; } }
        public bool AutoIncrement { get; private set; }
        public ForeignKeyConstraint ForeignKey { get; private set; }
        internal bool IsPrimaryKey { get; private set; }

        internal FieldDefinition(PropertyInfo property)
        {
            m_Property = property;
            var alias = property.GetCustomAttribute<AliasAttribute>();
            FieldName = alias == null ? property.Name : alias.Name;
            AutoIncrement = property.GetCustomAttribute<AutoIncrementAttribute>() != null;
            IsPrimaryKey = property.GetCustomAttribute<PrimaryKeyAttribute>() != null;
            var references = property.GetCustomAttribute<ReferencesAttribute>();
            ForeignKey = references == null ? null : new ForeignKeyConstraint(references.Type);
        }

        public object GetValue(object instance)
        {
            return m_Property.GetValue(instance, null);
        }

        /// <summary>
        /// Sets the property, converting the value to its type (a database gives a long for an
        /// int column, text for a Guid).
        /// </summary>
        public void SetValue(object instance, object value)
        {
            m_Property.SetValue(instance, ConvertTo(value, FieldType), null);
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The table a foreign key refers to.
    /// </summary>
    public class ForeignKeyConstraint
    {
        public Type ReferenceType { get; private set; }

        public ForeignKeyConstraint(Type referenceType)
        {
            ReferenceType = referenceType;
        }
    }
}
