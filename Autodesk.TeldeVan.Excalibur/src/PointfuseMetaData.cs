/*
 * Stores named, typed metadata values in a string-keyed table and reads them back as MetaProperty
 * objects. Each setProperty overload wraps its value in a MetaProperty stored under the name, and
 * getProperty looks it up. MetaProperty keeps the value as an object that is shown through the
 * value's own ToString. PointfuseMetaData adds fixed key names and reads the file version through
 * them.
 */
using System.Collections.Generic;
using System;

namespace Autodesk.TeldeVan.Excalibur
{
	/// <summary>
	/// MetaData of a Rcp/Rcs-File.
	/// </summary>
	public class MetaDataTable
	{
		/// <summary>
		/// Keyed by property name with the default string comparer, so names are case-sensitive;
		/// each entry's MetaProperty repeats the key as its Name.
		/// </summary>
		protected Dictionary<string, MetaProperty> m_Properties;

		public MetaDataTable()
		{
			m_Properties = new Dictionary<string, MetaProperty>();
		}

		/// <summary>
		/// Indexer assignment adds or replaces, so setting a name twice keeps only the last value
		/// and type; a null name throws from the dictionary.
		/// </summary>
		internal void setProperty(string propName, int   val) {    m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, uint  val) {    m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, long  val) {    m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, ulong val) {    m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, bool  val) {    m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, string val) {   m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, float val) {    m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, double val) {   m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, Vector3d val) { m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, Matrix4d val) { m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, Vector2d val) { m_Properties[propName] = new MetaProperty(propName, val); }
		internal void setProperty(string propName, Guid val) {     m_Properties[propName] = new MetaProperty(propName, val); }

		public MetaProperty getProperty(string propName)
		{
			// A null name or an unknown key both return null rather than throwing.
			MetaProperty val = null;
			if (propName != null)
			{
				m_Properties.TryGetValue(propName, out val);
			}
			return val;
		}
	}


	public class MetaProperty
	{
		private string m_PropertyName;
		/// <summary>
		/// The value is boxed as object and read back only through ToString.
		/// </summary>
		private object m_Value;

		public MetaProperty(string propertyName, int val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, uint val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, long val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, ulong val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, bool val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, string val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, float val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, double val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, Guid val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, Vector3d val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, Matrix4d val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}
		public MetaProperty(string propertyName, Vector2d val)
		{
			m_PropertyName = propertyName;
			m_Value = val;
		}

		public string Name
		{
			get
			{
				return m_PropertyName;
			}
		}

		public override string ToString()
		{
			return m_Value.ToString();
		}
	}


	public class PointfuseMetaData : MetaDataTable
	{
		//define key strings
		private const string KEY_SOFTWARE_NAME = "Software.Name";
		private const string KEY_SOFTWARE_VERSION = "Software.Version";
		private const string KEY_SOFTWARE_BUILDDATE = "Software.BuildDate";
		private const string KEY_SOFTWARE_COMPANY = "Software.Company";
		private const string KEY_SOFTWARE_LICENSE_VERSION = "Software.LicenseVersion";
		private const string KEY_SOFTWARE_LICENSE_SERIAL = "Software.LicenseSerial";

		/// <summary>
		/// Keys are dotted group.name strings; only KEY_FILE_VERSION is read by this class.
		/// </summary>
		private const string KEY_FILE_UUID = "File.UUID";
		private const string KEY_FILE_VERSION = "File.Version";
		private const string KEY_FILE_DATE_CREATED = "File.DateCreated";
		private const string KEY_FILE_DATE_LAST_MODIFIED = "File.DateLastModified";


		/// <summary>
		/// Starts empty; values arrive through the inherited setProperty overloads, which are
		/// internal to the assembly.
		/// </summary>
		public PointfuseMetaData()
			: base()
		{
		}

		internal string getFileVersion()
		{
			// Requires File.Version to have been set: getProperty returns null for a missing key,
			// and ToString is then called on that null.
			return getProperty(KEY_FILE_VERSION).ToString();
		}

	}
}
