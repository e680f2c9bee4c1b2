/*
 * Holds two values. Get returns the first of First and Second that is of reference type T, else
 * null.
 */
namespace DRARITEC.Common
{
  public class Pair<TFirst, TSecond>
  {
    public TFirst First { get; set; }

    public TSecond Second { get; set; }

    public T Get<T>() where T : class
    {
      if (this.First is T)
        return this.First as T;
      if (this.Second is T)
        return this.Second as T;
      return default (T);
    }
  }
}
