/*
 * A SQLite-mapped record for a named list with a creation time, whose three property setters each
 * raise PropertyChanged with that property's name so bound views refresh.
 */
using System;
using System.ComponentModel;
using SQLite;

namespace FalconDB.DataModel
{
    public class UserList : INotifyPropertyChanged
    {
		private int? _id;
		private string _name;
		private DateTime _created;

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// AutoIncrement lets the database assign Id when a row is inserted, so a new list can
		/// carry a null Id until then.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int? Id
		{
			get => _id;
			set
			{
				_id = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id"));
			}
		}

		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
			}
		}

		public DateTime Created
		{
			get => _created;
			set
			{
				_created = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Created"));
			}
		}
	}
}
