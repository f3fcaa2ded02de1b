// Stand-in for Prime31's Utils: logObject writes one log line describing an object (a list: its count and items).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            IList list = obj as IList;
            if (list == null)
            {
                Debug.Log(obj == null ? "null" : obj.ToString());
                return;
            }
            List<string> items = new List<string>();
            foreach (object item in list)
                items.Add(item == null ? "null" : item.ToString());
            Debug.Log("List (" + list.Count + "): [" + string.Join(", ", items) + "]");
        }
    }
}
