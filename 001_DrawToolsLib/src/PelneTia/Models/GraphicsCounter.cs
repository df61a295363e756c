/*
 * Keeps a running count per name string and returns the next index for that name. GetShapeCount
 * returns the current value and then increments it, adding a missing name at 0, so the first call
 * for a name returns 0 and the next returns 1. The copy constructor copies every entry into a new
 * dictionary, so later counts on the copy leave the source unchanged. Dispose drops the
 * dictionary, and serialization writes it under the ShapeIndex element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DrawToolsLib.ImageManagment;

namespace PelneTia.Models
{
    public class GraphicsCounter : IDisposable
    {
        //----------------------------------------------------------------------
        SerializableDictionary<string, int> dictionary;
        //----------------------------------------------------------------------
        [XmlElement("ShapeIndex")]
        public SerializableDictionary<string, int> Dictionary
        {
            get { return dictionary; }
            set { dictionary = value; }
        }
        //----------------------------------------------------------------------
        public GraphicsCounter()
        {
            dictionary = new SerializableDictionary<string, int>();
        }
        //----------------------------------------------------------------------
        public GraphicsCounter(GraphicsCounter shapeCounter)
        {
            dictionary = new SerializableDictionary<string, int>();
            foreach (string key in shapeCounter.dictionary.Keys)
                dictionary.Add(key, shapeCounter.dictionary[key]);
        }
        //----------------------------------------------------------------------
        public int GetShapeCount(string shapeClassName)
        {
            int nShape = 0;

            // An unseen name starts at 0, so its first call returns 0.
            if (!dictionary.ContainsKey(shapeClassName))
                dictionary.Add(shapeClassName, 0);

            nShape = dictionary[shapeClassName];
            // The increment happens after reading, so the returned value is the count before this
            // call.
            dictionary[shapeClassName] = dictionary[shapeClassName] + 1;
            return nShape;
        }
        // Dispose() calls Dispose(true)
        //-------------------------------------------------------------------
        public void Dispose()
        {
            // disposing true clears managed state; the dictionary is null afterwards, so the
            // counter must not be used again.
            Dispose(true);
            GC.SuppressFinalize(this);// Take yourself off the Finalization queue 
        }
        //-------------------------------------------------------------------
        // the bulk of the clean-up code is implemented in Dispose(bool)
        bool disposed;
        //-------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // free other state (managed objects).
                    dictionary = null;
                }
            }
            // Set outside the check so repeated Dispose calls do nothing more.
            disposed = true;
        }


    }


}
