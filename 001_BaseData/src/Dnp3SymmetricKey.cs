using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BaseData
{
	/// <summary>
	/// Symmetric User Key.
	/// </summary>
	[Serializable]
	[XmlType(TypeName = "Dnp3Key")]
	public class Dnp3SymmetricKey : ICloneable
	{
		#region Public Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Dnp3SymmetricKey()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="rtuName">Configured RTU name.</param>
		/// <param name="user">DNP user.</param>
		public Dnp3SymmetricKey(string rtuName, uint user)
		{
			this.RtuName = rtuName;
			this.User = user;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="rtuName">Configured RTU name.</param>
		/// <param name="user">DNP user.</param>
		/// <param name="key">Update key.</param>
		public Dnp3SymmetricKey(string rtuName, uint user, string key)
			: this(rtuName, user)
		{
			// Chains to the two-argument constructor so name and user are set before the key.
			this.UpdateKey = key;
		}

		#endregion

		#region Protected Constructors

		/// <summary>
		/// Construct a new instance of this object based on another
		/// object of the same type.
		/// </summary>
		/// <param name="obj">A previously defined object of the same type ot
		/// use as the basis for this new instance.</param>
		/// <exception cref="ArgumentNullException">Thrown if
		/// <paramref name="obj"/> is a null reference.</exception>
		protected Dnp3SymmetricKey(Dnp3SymmetricKey obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// All three members are strings or value types, so plain assignment gives an
			// independent copy.
			this.RtuName = obj.RtuName;
			this.User = obj.User;
			this.UpdateKey = obj.UpdateKey;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Configured RTU name.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (string), "")]
		public string RtuName { get; set; }

		/// <summary>
		/// User.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(typeof (uint), "0")]
		public uint User { get; set; }

		/// <summary>
		/// Update Key.
		/// </summary>
		[XmlAttribute]
		public string UpdateKey { get; set; }

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Make a new copy of this object.
		/// </summary>
		/// <returns>A new instance of this object containing the same
		/// values as this one.</returns>
		public object Clone()
		{
			return new Dnp3SymmetricKey(this);
		}

		#endregion
	}

	/// <summary>
	/// List of Symmetric Update Keys.
	/// </summary>
	[Serializable]
	public class Dnp3UserKeys : List<Dnp3SymmetricKey>, ICloneable
	{
		#region Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public Dnp3UserKeys()
		{
		}

		/// <summary>
		/// Construct a new instance of this object based on another
		/// object of the same type.
		/// </summary>
		/// <param name="obj">A previously defined object of the same type ot
		/// use as the basis for this new instance.</param>
		/// <exception cref="ArgumentNullException">Thrown if
		/// <paramref name="obj"/> is a null reference.</exception>
		protected Dnp3UserKeys(Dnp3UserKeys obj)
			: this()
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The base list starts empty; Clear keeps the copy holding only obj's keys.
			this.Clear();

			foreach (Dnp3SymmetricKey key in obj)
			{
				// Each key is cloned so changing a key in the copy never changes the source list.
				Add((Dnp3SymmetricKey) key.Clone());
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Make a new copy of this instance.
		/// </summary>
		/// <returns>A new copy of this instance.</returns>
		public object Clone()
		{
			return new Dnp3UserKeys(this);
		}

		#endregion
	}
}
