/*
 * List kept newest first: Push inserts at index 0 and drops the last item once Count passes
 * MaxSize.
 */
using System;
using System.Collections.Generic;

namespace Pelrinex {

  public class History<T> : List<T> {
    private readonly int max_size;

    public int MaxSize { get { return max_size;} }

    public History(int required_size) {
      max_size = required_size;
    }

    public string Get(string sindx) {
      // Non-numeric text throws FormatException; a negative index throws.
      var indx = Convert.ToInt32(sindx);
      if (indx < Count) {
        return this[indx].ToString();
      } else {
        return String.Empty;
      }
    }    

    public void Push(T obj) {
      this.Insert(0, obj);
      if (this.Count > this.max_size) {
        this.RemoveAt(this.Count-1);
      }
    }
  }
}
