/*
 * Finds one element in the current page's visual tree by running queries in sequence, each one
 * searching below the element the previous query matched. A single query first collects
 * descendants whose full type name matches, then keeps those whose locally set dependency property
 * values equal the given ones. If no type is given, it tests every UIElement in the subtree
 * against the properties. The query's index picks among the matches, which are in depth-first
 * pre-order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Telerik.MobileTesting.Extension.Querying
{
  public class QueryChain
  {
    public QueryChain()
    {
    }

    public QueryChain(Query query)
    {
      Queries = new[] { query };
    }

    public QueryChain(IEnumerable<Query> queries)
    {
      Queries = queries;
    }

    public IEnumerable<Query> Queries { get; private set; }

    public DependencyObject Run()
    {
      // The search starts at the frame's Content, which is the page being shown; no queries, or an
      // empty list, gives null.
      if (Queries != null && Queries.Count() > 0)
        return this.RunChained(this.Queries, (Application.Current.RootVisual as PhoneApplicationFrame).Content as DependencyObject);
      return null;
    }

    private DependencyObject RunChained(IEnumerable<Query> queries, DependencyObject rootObject)
    {
      foreach (var q in queries)
      {
        // Each later query starts from the previous match, and the first query that finds
        // nothing ends the chain with null.
        var found = this.RunSingle(q, rootObject);
        if (found != null)
          rootObject = found;
        else
        {
          rootObject = null;
          break;
        }
      }

      return rootObject;
    }

    private DependencyObject RunSingle(Query query, DependencyObject rootObject)
    {
      var foundObjects = new List<DependencyObject>();
      // first find objects by type
      if (!string.IsNullOrWhiteSpace(query.Class))
      {
        // The type search starts at rootObject, so an earlier step in the chain narrows this one.
        this.QueryForClass(rootObject, query.Class, foundObjects);
        if (foundObjects.Count == 0)
        {
          return null;
        }
      }
      // then filter by properties           
      if (query.properties != null && query.properties.Count() > 0)
      {
        // if no found object by type then we'll go the hard way and 
        // query the whole visual tree 
        if (foundObjects.Count == 0)
        {
          // Reached only when no type was given; every UIElement below rootObject is tested
          // against the properties.
          this.QueryFullVisualTreeForProperties(rootObject, query.properties, foundObjects);
        }
        else
        {
          // The type matches are copied and the list is replaced, so only those passing every
          // property check remain.
          var filteredObjects = foundObjects.ToList();
          foundObjects = new List<DependencyObject>();
          this.QueryFoundObjectsForProperties(filteredObjects, query.properties, foundObjects);
        }
      }

      // With 3 matches, index 2 returns the third and index 5 returns the first; index 0 or below
      // also returns the first. Empty results give null.
      if (foundObjects.Count > 1 && query.index > 0 && query.index < foundObjects.Count)
      {
        return foundObjects[query.index];
      }
      return foundObjects.FirstOrDefault();
    }

    private void QueryPropertiesCommon(DependencyObject obj, IEnumerable<KeyValuePair<string, object>> properties, List<DependencyObject> foundObjects)
    {
      // Counts properties matched in order; the loop stops at the first property that cannot be
      // found or does not match.
      int checkedPropertiesCount = 0;
      foreach (var prop in properties)
      {
        DependencyProperty propertyField = null;

        var fieldInfo = obj.GetType().GetField(prop.Key, System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
        if (fieldInfo == null)
        {
          // Falls back to the dependency property's static field, so the key "Text" finds the
          // field "TextProperty".
          fieldInfo = obj.GetType().GetField(prop.Key + "Property", System.Reflection.BindingFlags.FlattenHierarchy | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
        }

        if (fieldInfo == null)
        {
          break;
        }

        // The field's value is read from the object and cast; a field that is not a
        // DependencyProperty gives null here.
        propertyField = fieldInfo.GetValue(obj) as DependencyProperty;

        // Only a locally set value is compared. A value that comes from a style or default is not
        // local and will not equal the expected value.
        var val = obj.ReadLocalValue(propertyField);
        if (val == null || !val.Equals(prop.Value))
        {
          break;
        }

        checkedPropertiesCount++;
      }

      // The object matches only if every property passed; a break leaves the count short.
      if (checkedPropertiesCount == properties.Count())
      {
        foundObjects.Add(obj);
      }

    }

    private void QueryFoundObjectsForProperties(List<DependencyObject> objects, IEnumerable<KeyValuePair<string, object>> properties, List<DependencyObject> foundObjects)
    {
      foreach (var p in objects)
      {
        this.QueryPropertiesCommon(p, properties, foundObjects);
      }
    }

    private void QueryFullVisualTreeForProperties(DependencyObject baseObj, IEnumerable<KeyValuePair<string, object>> properties, List<DependencyObject> foundObjects)
    {
      var childrenCount = VisualTreeHelper.GetChildrenCount(baseObj);
      for (int i = 0; i < childrenCount; i++)
      {
        var child = VisualTreeHelper.GetChild(baseObj, i);

        // Only UIElements are tested, but the recursion below walks every child. baseObj itself is
        // never tested.
        if (child is UIElement)
        {
          this.QueryPropertiesCommon(child, properties, foundObjects);
        }

        this.QueryFullVisualTreeForProperties(child, properties, foundObjects);
      }
    }

    private void QueryForClass(DependencyObject baseObj, string typeName, List<DependencyObject> foundObjects)
    {
      var childrenCount = VisualTreeHelper.GetChildrenCount(baseObj);
      for (int i = 0; i < childrenCount; i++)
      {
        var child = VisualTreeHelper.GetChild(baseObj, i);
        // The full type name is compared ignoring case, for example
        // "System.Windows.Controls.Button"; a short name such as "Button" does not match.
        if (child is UIElement && child.GetType().FullName.Equals(typeName, System.StringComparison.OrdinalIgnoreCase))
        {
          foundObjects.Add(child);
        }

        // Recursing after the check adds a parent before its descendants, and this depth-first
        // order gives the query index its meaning.
        this.QueryForClass(child, typeName, foundObjects);
      }
    }
  }
}
