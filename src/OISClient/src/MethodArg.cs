using System;
using System.Collections.Generic;
using System.Linq;

namespace EOSS2
{
    /// <summary>
    /// Parses "key=value,key=value" strings; keys are trimmed and matched case-sensitively. Values
    /// are trimmed and cannot contain ',' since there is no quoting.
    /// </summary>
    class MethodArg
    {
        private Dictionary<string,string> _kvpairs = new Dictionary<string,string>();
        /// <summary>
        /// create key/value pairs from args parameter
        /// </summary>
        /// <param name="args">argument string</param>
        /// <remarks>
        /// separator is ','
        /// assigned char is '='
        /// </remarks>
        public MethodArg(string args)
        {
            Parse(args);
        }
        /// <summary>
        /// separate key/value pairs into container
        /// </summary>
        /// <param name="args">key/value pair string</param>
        private void Parse(string args)
        {
            _kvpairs.Clear();
            // Callers pass Convert.ToString(args), which turns a null object into an empty string;
            // an empty string yields one part without '=' and so no keys.
            string[] pairs = args.Split(',');
            if (pairs != null)
            {
                foreach (var pair in pairs)
                {
                    int eqindex = pair.IndexOf('=', 0);
                    // Skips parts with no '=' or an empty key such as "=x"; only the first '='
                    // splits, so "A=b=c" gives value "b=c".
                    if (eqindex > 0)
                    {
                        var key = pair.Substring(0, eqindex);
                        var val = pair.Substring(eqindex + 1);
                        // A repeated key, including one that differs only by surrounding spaces,
                        // makes Dictionary.Add throw ArgumentException out of the constructor.
                        _kvpairs.Add(key.Trim(), val.Trim());
                    }
                }
            }
        }
        /// <summary>
        /// return true if the key value is in the collection
        /// </summary>
        /// <param name="key">key value</param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            return _kvpairs.ContainsKey(key);
        }
        /// <summary>
        /// get the int value associated with the key
        /// </summary>
        /// <param name="key">key value</param>
        /// <param name="default_value">value to return of the key is not in the collection</param>
        /// <returns></returns>
        public int Get(string key, int default_value)
        {
            if (!_kvpairs.ContainsKey(key))
                return default_value;

            int value;
            try
            {
                // A present value that is empty, non-numeric or out of range returns the default,
                // the same as a missing key; parsing uses the current culture.
                value = Convert.ToInt32(_kvpairs[key]);
            }
            catch
            {
                value = default_value;
            }
            return value;
        }
        /// <summary>
        /// get the long value associated with the key
        /// </summary>
        /// <param name="key">key value</param>
        /// <param name="default_value">value to return if key is not in the collection</param>
        /// <returns></returns>
        public long Get(string key, long default_value)
        {
            if (!_kvpairs.ContainsKey(key))
                return default_value;

            long value;
            try
            {
                value = Convert.ToInt64(_kvpairs[key]);
            }
            catch
            {
                value = default_value;
            }
            return value;
        }
        /// <summary>
        /// get the boolean value associated with the key
        /// </summary>
        /// <param name="key">key value</param>
        /// <param name="default_value">value to return if the key is not in the collection</param>
        /// <returns></returns>
        public bool Get(string key, bool default_value)
        {
            if (!_kvpairs.ContainsKey(key))
                return default_value;

            bool value;
            try
            {
                // Only "true" in any case or "1" is true; a present value such as "yes" gives
                // false, not the default.
                value = _kvpairs[key].ToLower() == true.ToString().ToLower() || _kvpairs[key] == "1";
            }
            catch
            {
                value = default_value;
            }
            return value;
        }
        /// <summary>
        /// get the decimal value associated with the key
        /// </summary>
        /// <param name="key">key value</param>
        /// <param name="default_value">value to return if the key is not in the collection</param>
        /// <returns></returns>
        public decimal Get(string key, decimal default_value)
        {
            if (!_kvpairs.ContainsKey(key))
                return default_value;

            decimal value;
            try
            {
                value = Convert.ToDecimal(_kvpairs[key]);
            }
            catch
            {
                value = default_value;
            }
            return value;
        }
        /// <summary>
        /// get the string value associated with the key
        /// </summary>
        /// <param name="key">key value</param>
        /// <param name="default_value">value to return if the key is not in the collection</param>
        /// <param name="args">optional substitution values</param>
        /// <returns></returns>
        public string Get(string key, string default_value, params object[] args)
        {
            // Both the stored value and the default are used as format strings; a single '{' or
            // '}' makes string.Format throw FormatException, so literal braces must be doubled.
            if (!_kvpairs.ContainsKey(key))
                return string.Format(default_value, args);

            return string.Format(_kvpairs[key], args);
        }
    }
}
