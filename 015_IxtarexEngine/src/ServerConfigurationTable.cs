using System;
using System.Collections.Generic;
using System.Net.Http;
using System.IO.Compression;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Ixtarex.Collections;
#if __ANDROID__
using Android.App;
#endif


namespace Ixtarex.Engine
{
    public class GameParameterSelectorNotFoundException : Exception
    {
        public GameParameterSelectorNotFoundException() { }
        public GameParameterSelectorNotFoundException(string message) : base(message) { }
        public GameParameterSelectorNotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    public class CRMTableCell
    {
        public object CellNewValue { get; private set; }
        public string CellRefValue { get; private set; }
        public CellValueOperator Operator { get; private set; }
        public enum CellValueOperator
        {
            SET,
            ADD,
            MUL,
        }
        public CRMTableCell(string refValue, JToken jsonTableCell)
        {
            this.CellRefValue = refValue;
            CellNewValue = 0;
            if (jsonTableCell == null)
            {
                CellNewValue = "";
                this.Operator = CellValueOperator.SET;
                return;
            }
            string jsonStringValue = jsonTableCell.Value<string>();
            double doubleValue;
            if (!string.IsNullOrEmpty(jsonStringValue))
            {
                int startCondidering = 1;
                bool isNegative = false;
                switch (jsonStringValue[0])
                {
                case '+':
                    Operator = CellValueOperator.ADD;
                    break;
                case '-':
                    isNegative = true;  
                    Operator = CellValueOperator.ADD;
                    break;
                case '*':
                    Operator = CellValueOperator.MUL;
                    break;
                default :
                    Operator = CellValueOperator.SET;
                    startCondidering = 0;
                    break;
                }
                string numberValueString = jsonStringValue.Substring(startCondidering);
                if (!double.TryParse(numberValueString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out doubleValue))
                {
                    // It's a string
                    CellNewValue = jsonStringValue;
                    return;
                }
                if(isNegative)
                    CellNewValue = -(doubleValue); // here we declare ADD value , because of '-'
                else 
                    CellNewValue = (doubleValue);
                return;
            }
            int? jsonIntValue = jsonTableCell.Value<int?>();
            if (!jsonIntValue.HasValue)
                throw new GameParameterSelectorNotFoundException("table cell " + CellRefValue + " doesn't have a value of type string or int");
            CellNewValue = (double)jsonIntValue;
            Operator = CellValueOperator.SET;

        }
    }

    /// <summary>
    /// This class hold all the table cells of one field changer.
    /// Each cell gives the value to apply for one value of the Index Field column
    /// </summary>
    public class CRMTableFieldChanger
    {
#region Public Interface
        public string FieldToChange { get; private set; }
        public string IndexField { get; private set; }
        public List<CRMTableCell> TableCells{get; private set;}
        public CRMTableFieldChanger(string idxField, string fieldChange, JObject jsonTableCells)
        {
            // Intern the string using Ixtarex.Util.MoreReflection to avoid duplicate 
            //  during JSON parse in case of diferent JSON files with the same key
            FieldToChange = Ixtarex.Util.MoreReflection.Intern(fieldChange);
            IndexField = Ixtarex.Util.MoreReflection.Intern(idxField);
            TableCells = new List<CRMTableCell>();
            foreach (JProperty field in jsonTableCells.Properties())
            {
                if (field.Value.Type == JTokenType.Null)
                    continue; // in case of node with no value
                CRMTableCell temp = new CRMTableCell(field.Name, field.Value);
                TableCells.Add(temp);
            }
        }
#endregion
    }

    /// <summary>
    /// This class hold all the field changers of the table selector.
    /// To select one field changer, the Selector Manager will have to select a value in the Index Field column
    /// </summary>
    public class CRMTableChanger
    {
        #region Public Interface
        public string TableName { get; private set; }
        public List<CRMTableFieldChanger> FieldChangers { get; private set; }
        public CRMTableChanger(string tablename, JObject jsonTable)
        {
            this.TableName = tablename;
            FieldChangers = new List<CRMTableFieldChanger>();
            foreach (JProperty table in jsonTable.Properties())
            {
                string[] split = table.Name.Split(fieldIndexSeparator);
                if (split.Length != 2)
                    throw new GameParameterSelectorNotFoundException("Field changer " + table.Name + " do not contain 2 part separated by @");
                FieldChangers.Add(new CRMTableFieldChanger(split[0], split[1], (JObject)table.Value));
            }
        }
        #endregion
        #region Private
        static char fieldIndexSeparator = '@';
        #endregion
    }

    /// <summary>
    /// This class hold all the tables changers of the selector manager.
    /// To select a database to change, the Selector Manager will have to select a value in the Table column
    /// </summary>
    public class CRMDatabaseChanger
    {
        #region Public Interface
        public List<CRMTableChanger> TableChangers { get; private set; } = new List<CRMTableChanger>();
        public CRMDatabaseChanger() {}
        public CRMDatabaseChanger(JObject overrideTables = null)
        {
            if(overrideTables != null)
            {
                ParseTableChangers(overrideTables);
            }
        }
        public void ParseTableChangers(JObject overrideTables)
        {
            this.Clear();
            foreach (JProperty table in overrideTables.Properties())
            {
                TableChangers.Add(new CRMTableChanger(table.Name, (JObject)table.Value));
            }
        }
        public void Clear()
        {
            this.TableChangers.Clear();
        }
#endregion
    }
}
