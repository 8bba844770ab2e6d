/*
 * Describes a set of labelled data-entry fields as nested types: a column holds named groups, and
 * each group holds field lines carrying a label, an expected data type, a value and a hint.
 * AddData builds a fixed sample layout of three groups.
 */
using System;
using System.Collections.Generic;

namespace Launchpad.LIB.Models
{
    public class UserDataFieldsModel
    {
        public class FieldLine
        {
            public string Label { get; set; }
            /// <summary>
            /// In the lines AddData builds, this holds a System.Type object such as typeof(Double),
            /// while Value is left null.
            /// </summary>
            public object DataType { get; set; }
            public object Value { get; set; }
            public string Hint { get; set; }
        }

        public class FieldGroup
        {
            public string Name { get; set; }
            public List<FieldLine> Fields { get; set; }
        }

        public class FieldColumns
        {
            public string ColumnName { get; set; }
            public List<FieldGroup> FieldGroups { get; set; }
        }


        /// <summary>
        /// AddData returns its layout without storing it here, so this stays null until a caller
        /// assigns it.
        /// </summary>
        public FieldColumns UserDataFields { get; set; }

        /// <summary>
        /// Every call builds new objects: a column with an empty name and the groups "Before
        /// start", "Start Parameters" and "Cruise Parameters", holding one, three and four fields.
        /// </summary>
        public FieldColumns AddData()
        {
            var grp0 = new FieldGroup()
            {
                Name = "Before start",
                Fields = new List<FieldLine>
                {
                    new FieldLine() { Label = "TOC D/DOWN ALT", DataType = typeof(string) , Hint = "feet" }
                }
            };
            var grp1 = new FieldGroup()
            {
                Name = "Start Parameters",
                Fields = new List<FieldLine>
                {
                    new FieldLine() { Label = "Battery v", DataType = typeof(Double), Hint = "voltage" },
                    new FieldLine() { Label = "Start ITT L", DataType = typeof(Int32) , Hint = "degrees C" },
                    new FieldLine() { Label = "Start ITT R", DataType = typeof(Int32) , Hint = "degrees C" },
                }
            };
            var grp2 = new FieldGroup()
            {
                Name = "Cruise Parameters",
                Fields = new List<FieldLine>
                {
                    new FieldLine() { Label = "Torque", DataType = typeof(Double), Hint = ""},
                    new FieldLine() { Label = "FF/Eng/Hr", DataType = typeof(Int32) , Hint = ""},
                    new FieldLine() { Label = "IAS", DataType = typeof(Int32) , Hint = "KIAS"},
                    new FieldLine() { Label = "TAS", DataType = typeof(Int32) , Hint = "KTAS"},
                }
            };

            return new FieldColumns()
            {
                ColumnName = "",
                FieldGroups = new List<FieldGroup> { grp0, grp1, grp2 }
            };
        }
    }
}
