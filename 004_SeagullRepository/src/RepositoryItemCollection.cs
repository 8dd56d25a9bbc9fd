using System.Collections.ObjectModel;
using Seagull.CloudStorage;

namespace Seagull.Repository
{
	public class RepositoryItemCollection<T> : ObservableCollection<T> where T : RepositoryItem
	{
		public RepositoryItemCollection()
		{
		}

		/// <summary>
		/// Items are matched by FullName, ignoring case under the current culture.
		/// </summary>
		public bool ContainsItem(T searchItem)
		{
			foreach (var item in Items)
			{
				if (item.FullName.Equals(searchItem.FullName, System.StringComparison.CurrentCultureIgnoreCase))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the given item from the colleciton.
		/// </summary>
		/// <returns><c>true</c> if the item was found and removed, <c>false</c> if the item wasn't found.</returns>
		/// <param name="removeItem">Item to be removed.</param>
		public bool RemoveItem(T removeItem)
		{
			bool returnValue = false;
			int targetIndex = -1;

			for (int i = 0; i < Items.Count; i++)
			{
				var item = Items[i];
				// Unlike ContainsItem, this matches by Name and is case-sensitive. Only the first
				// match is removed.
				if (item.Name.Equals(removeItem.Name))
				{
					targetIndex = i;
					break;
				}
			}

			if (targetIndex != -1)
			{
				// Removing through the base collection raises CollectionChanged for observers.
				base.RemoveItem(targetIndex);
				returnValue = true;
			}

			return returnValue;
		}

		/// <summary>
		/// Removes a Repository Item from the collection.
		/// </summary>
		/// <returns><c>true</c> if the item was found and removed, <c>false</c> if the item wasn't found.</returns>
		/// <param name="name">The name to identify the items with.</param>
		public bool RemoveItemByName(string name)
		{
			// A null or empty name removes nothing.
			if (string.IsNullOrEmpty(name))
				return false;

			bool returnValue = false;
			int targetIndex = -1;

			for (int i = 0; i < Items.Count; i++)
			{
				var item = Items[i];
				if (item.Name.Equals(name))
				{
					targetIndex = i;
					break;
				}
			}

			if (targetIndex != -1)
			{
				base.RemoveItem(targetIndex);
				returnValue = true;
			}

			return returnValue;
		}
	}

	public class RepositoryFileCollection : RepositoryItemCollection<RepositoryFile>
	{
		public RepositoryFileCollection()
		{
		}
	}
}
