/*
 * A property-grid type converter that lets a property be set to one of several element types, or
 * to null, chosen by name from a dropdown. The names come from XmlElement attributes. The first
 * place it looks is the enclosing property, declared on the grandparent node's type in the grid
 * tree. The second is the property itself on the context instance. If neither has attributes, the
 * declared type name is used. GetStandardValues, ConvertFrom and ConvertTo all repeat this same
 * lookup order, so the names listed, parsed and displayed stay consistent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using VisualHint.SmartPropertyGrid;

namespace BaseData {
	public class ExistsConverter : ExpandableObjectConverter {
		/// <summary>
		/// Returning false lets the grid accept typed text that is not in the dropdown list.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
			return false;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
			return true;
		}

		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			var names = new List<string>();

			{
				// Only the SmartPropertyGrid context exposes the tree walk. With any other context
				// the code skips straight to the instance lookup below.
				PropertyTypeDescriptorContext ctx = context as PropertyTypeDescriptorContext;
				if(ctx != null) {
					var owner = ctx.OwnerPropertyEnumerator;
					var grandParent = owner.Parent;
					var parent = grandParent.Property;
					if(parent.Value != null) {
						var compDesc = parent.Value.PropertyDescriptor;
						{
							var grandGrandParent = grandParent.Parent;
							var grandParent2 = grandGrandParent.Property;
							if(grandParent2.Value != null) {
								var compDesc2 = grandParent2.Value.PropertyDescriptor;
								// Finds the parent property as declared on the grandparent's type,
								// so that attributes placed on the enclosing property supply the
								// names.
								var comp2 = compDesc2.PropertyType.GetProperty(parent.Name);
								if(comp2 != null) {
									foreach(XmlElementAttribute att in comp2.GetCustomAttributes(typeof(XmlElementAttribute), true)) {
										names.Add(att.ElementName);
									}
								}
							}
						}
					}
				}

				// Runs only when the tree walk found no attributes or was skipped.
				if(names.Count == 0) {
					{
						var pi = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name);
						if(pi != null) {
							foreach(XmlElementAttribute att in pi.GetCustomAttributes(typeof(XmlElementAttribute), true)) {
								names.Add(att.ElementName);
							}
						}
					}
				}

				// Example: a property of type Foo with no XmlElement attributes yields the list
				// Foo, null.
				if(names.Count == 0) {
					names.Add(context.PropertyDescriptor.PropertyType.Name);
				}

				// "null" is always the last entry. ConvertFrom turns it back into a null
				// reference.
				names.Add("null");
				return new TypeConverter.StandardValuesCollection(names.ToArray());
			}
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if(sourceType == typeof(string)) {
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {

			if(value is string) {
				// This check runs before any attribute lookup, so the text "null" always yields
				// null.
				if((value as string) == "null") {
					return null;
				}

				{
					PropertyTypeDescriptorContext ctx = context as PropertyTypeDescriptorContext;
					if(ctx != null) {
						var owner = ctx.OwnerPropertyEnumerator;
						var grandParent = owner.Parent;
						var parent = grandParent.Property;
						if(parent.Value != null) {
							var compDesc = parent.Value.PropertyDescriptor;
							{
								var grandGrandParent = grandParent.Parent;
								var grandParent2 = grandGrandParent.Property;
								if(grandParent2.Value != null) {
									var compDesc2 = grandParent2.Value.PropertyDescriptor;
									var comp2 = compDesc2.PropertyType.GetProperty(parent.Name);
									if(comp2 != null) {
										foreach(XmlElementAttribute att in comp2.GetCustomAttributes(typeof(XmlElementAttribute), true)) {
											if(att.ElementName == value.ToString()) {
												var tmpType = att.Type;
												// String-typed elements return the chosen name
												// itself instead of constructing a string object.
												if(tmpType == typeof(string)) {
													return value as string;
												}
												if(tmpType != null) {
													// Activator.CreateInstance needs a public
													// parameterless constructor on the attribute's type,
													// and throws if there is none.
													return Activator.CreateInstance(tmpType);
												}
											}
										}
									}
								}
							}
						}
					}
				}

				{
					var pi = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name);
					if(pi != null) {
						foreach(XmlElementAttribute att in pi.GetCustomAttributes(typeof(XmlElementAttribute), true)) {
							if(att.ElementName == value.ToString()) {
								var tmpType = att.Type;
								if(tmpType == typeof(string)) {
									return value as string;
								}
								if(tmpType != null) {
									return Activator.CreateInstance(tmpType);
								}
							}
						}
					}
				}

				// Reached when no attribute name matched the text. It builds a default instance of
				// the declared type, which pairs with the single type-name entry listed by
				// GetStandardValues.
				return Activator.CreateInstance(context.PropertyDescriptor.PropertyType);

			}
			return base.ConvertFrom(context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType) {
			if(destinationType == typeof(string)) {
				if(value == null) {
					// A null value is displayed as "<null>".
					return "<null>";
				}
				// String values skip the name lookup and go to the base converter.
				if(!(value is string)) {
					{
						PropertyTypeDescriptorContext ctx = context as PropertyTypeDescriptorContext;
						if(ctx != null) {
							var owner = ctx.OwnerPropertyEnumerator;
							var grandParent = owner.Parent;
							var parent = grandParent.Property;
							if(parent.Value != null) {
								var compDesc = parent.Value.PropertyDescriptor;
								{
									var grandGrandParent = grandParent.Parent;
									var grandParent2 = grandGrandParent.Property;
									if(grandParent2.Value != null) {
										var compDesc2 = grandParent2.Value.PropertyDescriptor;
										var comp2 = compDesc2.PropertyType.GetProperty(parent.Name);
										if(comp2 != null) {
											foreach(XmlElementAttribute att in comp2.GetCustomAttributes(typeof(XmlElementAttribute), true)) {
												// Matching uses the exact runtime type, so an
												// instance of a subclass of an attribute's type does
												// not match that attribute.
												if(att.Type == value.GetType()) {
													var tmpType = att.Type;
													if(tmpType == typeof(string)) {
														return value as string;
													}
													if(tmpType != null) {
														return att.ElementName;
													}
												}
											}
										}
									}
								}
							}
						}
					}

					{
						var pi = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name);
						if(pi != null) {
							foreach(XmlElementAttribute att in pi.GetCustomAttributes(typeof(XmlElementAttribute), true)) {
								if(att.Type == value.GetType()) {
									var tmpType = att.Type;
									if(tmpType == typeof(string)) {
										return value as string;
									}
									if(tmpType != null) {
										return att.ElementName;
									}
								}
							}
						}
					}

					// When no attribute type matches, display falls back to the base converter's
					// text.
					return base.ConvertTo(context, culture, value, destinationType);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
