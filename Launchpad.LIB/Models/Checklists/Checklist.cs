using System;
using System.Collections.Generic;

namespace Launchpad.LIB.Models.Checklists
{
    /// <summary>
    /// Checklist - A group of one or more items for a checklist group  
    /// </summary>
    public class Checklist
    {
        public String ChecklistName { get; set; }
        /// <summary>
        /// Completed is a non-nullable DateTime, so an unfinished checklist holds DateTime.MinValue
        /// unless set.
        /// </summary>
        public DateTime Completed { get; set; }
        public List<Item> Items { get; set; }
    }

    /// <summary>
    /// Top of the nesting: a Collection holds Groups, each Group holds Checklists, and each
    /// Checklist holds Items.
    /// </summary>
    public class Collection
    {
        public String CollectionName { get; set; }
        public List<Group> Groups { get; set; }
    }

    /// <summary>
    /// Checklist Group - A group of on or more checklists  
    /// </summary>
    public class Group
    {
        public String ChecklistGroup { get; set; }
        public DateTime Completed { get; set; }
        public List<Checklist> Checklists { get; set; }
    }

    /// <summary>
    /// Item - An individual checklist item 
    /// </summary>
    public class Item
    {
        public int ID { get; set; }
        public String Check { get; set; }
        public String Description { get; set; }
        public Boolean Optional { get; set; }
        public Boolean Completed { get; set; }
        public Boolean Ignored { get; set; }
    }
}
