/*
 * Keeps items in a list in memory and answers every data store call with a task that has already
 * completed, matching items by Id with ordinal string equality.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Launchpad.GALVADOR.Models;

namespace Launchpad.GALVADOR.Services
{
    /// <summary>
    /// In-memory store of items
    /// </summary>
    public class MockDataStore : IDataStore<Item>
    {
        readonly List<Item> items = new List<Item>();

        public async Task<bool> AddItemAsync(Item item)
        {
            // Duplicate Ids are added as well, and lookups and updates then see only the first.
            items.Add(item);
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Item item)
        {
            var oldItem = items.FirstOrDefault(i => i.Id == item.Id);
            if (oldItem == null) return await Task.FromResult(false);
            // The new item goes in at the old one's position, so list order is kept.
            items[items.IndexOf(oldItem)] = item;
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            return await Task.FromResult(items.RemoveAll(i => i.Id == id) > 0);
        }

        public async Task<Item> GetItemAsync(string id)
        {
            return await Task.FromResult(items.FirstOrDefault(i => i.Id == id));
        }

        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            // Returns a copy, so a caller's list doesn't change with later adds or deletes;
            // forceRefresh has no effect.
            return await Task.FromResult(items.ToList());
        }
    }
}
