// Stand-in for VisualHint.SmartPropertyGrid, the commercial property grid that the program's
// editors use. Only the members BaseData calls: PropertyValueDisplayedAs keeps its arguments so that
// code reading it by reflection (ApplicationTypes, Enums) gets the displayed names.
using System;
using System.ComponentModel;

namespace VisualHint.SmartPropertyGrid
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class PropertyValueDisplayedAsAttribute : Attribute
	{
		private readonly string[] displayedValues;

		public PropertyValueDisplayedAsAttribute(params string[] displayedValues)
		{
			this.displayedValues = displayedValues ?? new string[0];
		}

		/// <summary>Pairs of value and label; a null label hides that value.</summary>
		public PropertyValueDisplayedAsAttribute(bool pairs, params object[] valuesAndLabels)
		{
			var labels = new System.Collections.Generic.List<string>();
			for (int i = 1; i < valuesAndLabels.Length; i += 2)
			{
				if (valuesAndLabels[i] != null)
				{
					labels.Add(valuesAndLabels[i].ToString());
				}
			}
			displayedValues = labels.ToArray();
		}

		public object DisplayedValues
		{
			get { return displayedValues; }
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class PropertyFeelAttribute : Attribute
	{
		public PropertyFeelAttribute(string feel)
		{
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class PropertyLookAttribute : Attribute
	{
		public PropertyLookAttribute(Type lookType)
		{
		}
	}

	public class PropertyCheckboxLook
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class PropertyValidatorAttribute : Attribute
	{
		public PropertyValidatorAttribute(Type validatorType, params object[] arguments)
		{
		}
	}

	public class PropertyValidatorMinMax
	{
	}

	/// <summary>A value row of the grid: the descriptor of the property it shows.</summary>
	public class PropertyValue
	{
		public PropertyDescriptor PropertyDescriptor { get; set; }
	}

	/// <summary>A row of the grid.</summary>
	public class Property
	{
		public string Name { get; set; }

		public PropertyValue Value { get; set; }
	}

	/// <summary>Walks the rows of the grid from a row to its parents.</summary>
	public class PropertyEnumerator
	{
		public PropertyEnumerator Parent { get; set; }

		public Property Property { get; set; }
	}

	/// <summary>The context the grid hands to type converters: the row being edited.</summary>
	public abstract class PropertyTypeDescriptorContext : ITypeDescriptorContext
	{
		public PropertyEnumerator OwnerPropertyEnumerator { get; set; }

		public abstract IContainer Container { get; }

		public abstract object Instance { get; }

		public abstract PropertyDescriptor PropertyDescriptor { get; }

		public abstract object GetService(Type serviceType);

		public abstract void OnComponentChanged();

		public abstract bool OnComponentChanging();
	}
}
