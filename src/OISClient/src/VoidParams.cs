/*
 * Parses a colon-separated void spec such as "FG:2:5" or "Sides:*". The first segment becomes
 * ItemTypeID and the rest are object numbers, or "*" to match any number. Close checks ItemTypeID
 * and calls Contains to decide which items to void.
 */
using System.Collections.Generic;
using System.Linq;

namespace EOSS2
{
    class VoidParams
    {
        private string _args;
        private List<int> _objectNumberList = new List<int>();
        private bool _isAll;

        public VoidParams(string args)
        {
            _args = args;
            Parse(args);
        }
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_args))
                return _args;
            return string.Empty;
        }

        public string ItemTypeID
        {
            get;
            private set;
        }

        public bool Contains(int value)
        {
            return _isAll || _objectNumberList.Contains(value);
        }
        private void Parse(string args)
        {
            // An empty string splits into one empty segment, giving an empty ItemTypeID and no
            // numbers.
            string[] parts = args.Split(':');
            if (parts != null)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i == 0)
                    {
                        ItemTypeID = parts[i];
                        continue;
                    }
                    // After "*", Contains returns true for any value. Numbers that follow are
                    // still added but do not change the result.
                    if (parts[i] == "*")
                    {
                        _objectNumberList.Clear();
                        _isAll = true;
                    }
                    int num;
                    if (int.TryParse(parts[i],out num))
                    {
                        _objectNumberList.Add(num);
                    }
                }
            }
        }
    }
}
