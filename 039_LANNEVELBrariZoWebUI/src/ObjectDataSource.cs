/*
 * Swaps the page's data source type for a generated wrapper type so that select methods returning
 * IList<T> get sorted by the sort expression of the bound control. On the first Selecting event it
 * finds the configured select method by name and parameter names, emits a type whose select method
 * calls the original and passes its result to Sort<T>, then repoints TypeName at that type.
 * Wrapper types go into one dynamic assembly per AppDomain and are cached per MethodInfo, so every
 * control instance bound to the same method reuses one type. Sorting compares property values read
 * through fast invokers, one comparer per comma-separated key.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using LANNEVEL.Common.Reflection;
using System.Reflection;
using System.Web.Compilation;
using System.Reflection.Emit;
using System.Web;
using System.Security.Principal;

namespace LANNEVEL.BrariZo.Web.UI
{
  [ToolboxData("<{0}:ObjectDataSource runat=server></{0}:ObjectDataSource>")]
  public class ObjectDataSource : System.Web.UI.WebControls.ObjectDataSource
  {
    /// <summary>
    /// Set on the first Selecting event of this instance, so the method lookup and TypeName rewrite
    /// run at most once per control.
    /// </summary>
    private bool _bResolvedDataSource;
    private static System.Reflection.Emit.AssemblyBuilder _oAssembly;
    private static ModuleBuilder _oModule;
    /// <summary>
    /// Maps each original select method to its wrapper type name; static, so it is shared by every
    /// instance and request in the AppDomain.
    /// </summary>
    private static IDictionary<MethodInfo, string> _oWrapperTypes;

    /// <summary>
    /// Creates the run-only dynamic assembly and module once per AppDomain, with names made unique
    /// by a fresh Guid each.
    /// </summary>
    static ObjectDataSource()
    {
      // DynamicAssembly
      AssemblyName assemblyName = new AssemblyName();
      assemblyName.Name = "Assembly" + Guid.NewGuid().ToString("N");
      _oAssembly = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
      _oModule = _oAssembly.DefineDynamicModule("Module" + Guid.NewGuid().ToString("N"));
      _oWrapperTypes = new Dictionary<MethodInfo, string>();
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
    }

    /// <summary>
    /// Answers assembly-qualified lookups of wrapper types by returning the dynamic assembly when
    /// its exact full name is requested; null leaves the request to other handlers.
    /// </summary>
    private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
      if (args.Name == _oAssembly.GetName().ToString())
      {
        return _oAssembly;
      }
      return null;
    }

    public ObjectDataSource()
    {
      Selecting += new ObjectDataSourceSelectingEventHandler(OnSelecting);
    }

    private void OnSelecting(object sender, ObjectDataSourceSelectingEventArgs e)
    {
      // The extra parameter is registered so the wrapper's last argument, typed
      // DataSourceSelectArguments, is passed by name along with the rest.
      Parameter param = SelectParameters["DataSourceSelectArguments"];
      if (param == null)
      {
        param = new Parameter("DataSourceSelectArguments", TypeCode.Object);
        SelectParameters.Add(param);
      }
      e.InputParameters["DataSourceSelectArguments"] = e.Arguments;
      // Mono's parameters ignore DbType, so a Guid (an id from the query string) arrives as text.
      foreach (Parameter par in SelectParameters)
        if (par.DbType == System.Data.DbType.Guid && e.InputParameters[par.Name] is string)
          e.InputParameters[par.Name] = new Guid((string)e.InputParameters[par.Name]);
      if (_bResolvedDataSource)
        return;
      _bResolvedDataSource = true;
      Type type = BuildManager.GetType(TypeName, false, false);
      List<string> parameterNames = new List<string>();
      foreach (Parameter par in SelectParameters)
      {
        // The original method has no DataSourceSelectArguments parameter, so its name is left out
        // when matching against it.
        if (par.Name != "DataSourceSelectArguments")
          parameterNames.Add(par.Name);
      }
      // With paging on, the data source also passes the row-count and start-index arguments, so
      // the original select method must declare them.
      if (this.EnablePaging)
      {
        if (!string.IsNullOrEmpty(this.MaximumRowsParameterName))
          parameterNames.Add(this.MaximumRowsParameterName);
        if (!string.IsNullOrEmpty(this.StartRowIndexParameterName))
          parameterNames.Add(this.StartRowIndexParameterName);
      }
      MethodInfo selectingMethod = GetMethod(type, this.SelectMethod, parameterNames);
      if (selectingMethod == null) throw new InvalidOperationException("Method not found");
      // Only methods returning exactly IList<T> get a wrapper; any other return type leaves
      // TypeName unchanged and the base sorting applies.
      if (selectingMethod.ReturnType == null || !selectingMethod.ReturnType.IsGenericType || selectingMethod.ReturnType.GetGenericTypeDefinition() != typeof(IList<>)) return;
      string str;
      if (_oWrapperTypes.TryGetValue(selectingMethod, out str))
      {
        TypeName = WrapperTypeName(str);
        return;
      }
      // The type name joins the declaring type's full name without dots, the method name and a
      // Guid, e.g. Shop.Data.Repo and GetItems give "ShopDataRepoGetItems" followed by 32 hex
      // digits.
      str = selectingMethod.DeclaringType.FullName.Replace(".", "") + selectingMethod.Name + Guid.NewGuid().ToString("N");
      _oWrapperTypes[selectingMethod] = str;
      // The wrapper derives from the original type, so the select and count methods stay reachable
      // on it; a sealed or static type cannot be derived from, so its wrapper derives from object.
      TypeBuilder typeBuilder = _oModule.DefineType(str, TypeAttributes.NotPublic, type.IsSealed ? typeof(object) : type);
      typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);
      // The access flags FamANDAssem and Family together equal Public, so the generated select
      // method is public and virtual under the same name as the original.
      MethodBuilder methodBuilder = typeBuilder.DefineMethod(this.SelectMethod, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual);
      List<Type> iList = new List<Type>();
      ParameterInfo[] requiredParams = selectingMethod.GetParameters();
      foreach (ParameterInfo requiredParam in requiredParams)
        iList.Add(requiredParam.ParameterType);
      iList.Add(typeof(DataSourceSelectArguments));
      methodBuilder.SetParameters(iList.ToArray());
      methodBuilder.SetReturnType(typeof(object));
      for (int index = 0; index < requiredParams.Length; index++)
        methodBuilder.DefineParameter(index + 1, ParameterAttributes.None, requiredParams[index].Name);
      methodBuilder.DefineParameter(requiredParams.Length + 1, ParameterAttributes.None, "DataSourceSelectArguments");
      ILGenerator ilGenerator = methodBuilder.GetILGenerator();
      // For an instance method a new object of the original type is built on every call through
      // its parameterless constructor; argument 0 is the wrapper itself, so original arguments
      // start at 1.
      if (!selectingMethod.IsStatic)
        ilGenerator.Emit(OpCodes.Newobj, type.GetConstructor(Type.EmptyTypes));
      for (Int32 i = 0; i < requiredParams.Length; i++)
        CompilerHelper.LoadParameter(ilGenerator, i + 1);
      if (selectingMethod.IsStatic)
        ilGenerator.Emit(OpCodes.Call, selectingMethod);
      else
        ilGenerator.Emit(OpCodes.Callvirt, selectingMethod);
      // The stack now holds the returned list; pushing the last argument lets Sort<T>(list,
      // arguments) consume both and leave its result as the return value.
      CompilerHelper.LoadParameter(ilGenerator, requiredParams.Length + 1);
      // T is taken from the return type, e.g. IList<Customer> gives Sort<Customer>.
      MethodInfo genericSort = this.GetType().GetMethod("Sort").MakeGenericMethod(selectingMethod.ReturnType.GetGenericArguments());
      ilGenerator.Emit(OpCodes.Call, genericSort);
      ilGenerator.Emit(OpCodes.Ret);
      // The count method receives the same non-paging arguments plus DataSourceSelectArguments, so
      // the data source can call it on the wrapper as well.
      if (!string.IsNullOrEmpty(this.SelectCountMethod))
      {
        if (this.EnablePaging)
        {
          // The count method takes no paging arguments, so their names are removed before matching
          // it.
          if (!string.IsNullOrEmpty(this.MaximumRowsParameterName))
            parameterNames.Remove(this.MaximumRowsParameterName);
          if (!string.IsNullOrEmpty(this.StartRowIndexParameterName))
            parameterNames.Remove(this.StartRowIndexParameterName);
        }
        MethodInfo countMethodInfo = GetMethod(type, this.SelectCountMethod, parameterNames);
        iList = new List<Type>();
        ParameterInfo[] countParams = countMethodInfo.GetParameters();
        foreach (ParameterInfo requiredParam in countParams)
          iList.Add(requiredParam.ParameterType);
        iList.Add(typeof(DataSourceSelectArguments));
        methodBuilder = typeBuilder.DefineMethod(this.SelectCountMethod, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual);
        methodBuilder.SetParameters(iList.ToArray());
        methodBuilder.SetReturnType(countMethodInfo.ReturnType);
        for (int index = 0; index < countParams.Length; index++)
          methodBuilder.DefineParameter(index + 1, ParameterAttributes.None, countParams[index].Name);
        methodBuilder.DefineParameter(countParams.Length + 1, ParameterAttributes.None, "DataSourceSelectArguments");
        ilGenerator = methodBuilder.GetILGenerator();
        if (!selectingMethod.IsStatic)
          ilGenerator.Emit(OpCodes.Newobj, type.GetConstructor(Type.EmptyTypes));
        for (Int32 i = 0; i < countParams.Length; i++)
          CompilerHelper.LoadParameter(ilGenerator, i + 1);
        if (selectingMethod.IsStatic)
          ilGenerator.Emit(OpCodes.Call, countMethodInfo);
        else
          ilGenerator.Emit(OpCodes.Callvirt, countMethodInfo);

        ilGenerator.Emit(OpCodes.Ret);
      }
      typeBuilder.CreateType();
      // From now on the base data source instantiates the wrapper instead of the configured type.
      TypeName = WrapperTypeName(str);
    }

    /// <summary>
    /// Mono's ObjectDataSourceView finds a plain type name in every loaded assembly, the dynamic
    /// one among them, while an assembly-qualified name goes first to the site's AssemblyResolve
    /// handlers, where AspNetHandler's throws for a file it does not find.
    /// </summary>
    private static string WrapperTypeName(string name)
    {
      return Type.GetType("Mono.Runtime") != null ? name : name + ", " + _oAssembly.GetName().ToString();
    }

    /// <summary>
    /// Returns the first public static or instance method, inherited ones included, whose name
    /// matches ignoring case, which is not an open generic, and whose parameter count equals the
    /// list size with every parameter name in the list. Order and types are not checked: names id,
    /// maximumRows and startRowIndex match Get(int id, int startRowIndex, int maximumRows). Returns
    /// null when nothing matches.
    /// </summary>
    private static MethodInfo GetMethod(Type type, string methodName, List<string> parameterNames)
    {
      foreach (MethodInfo info in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public))
      {
        if (String.Equals(methodName, info.Name, StringComparison.OrdinalIgnoreCase) && !info.IsGenericMethodDefinition)
        {
          ParameterInfo[] param = info.GetParameters();
          if (param.Length == parameterNames.Count)
          {
            bool bMatchesParams = true;
            foreach (ParameterInfo parameter in param)
            {
              if (!parameterNames.Contains(parameter.Name))
              {
                bMatchesParams = false;
                break;
              }
            }
            if (bMatchesParams)
            {
              return info;
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Public because the emitted wrapper code calls it. An empty sort expression returns the list
    /// as is; a List&lt;T&gt; is sorted in place, any other IList&lt;T&gt; is copied first.
    /// </summary>
    public static IList<T> Sort<T>(IList<T> list, DataSourceSelectArguments e)
    {
      if (String.IsNullOrEmpty(e.SortExpression))
        return list;
      List<T> l = list as List<T>;
      if (l == null)
        l = new List<T>(list);
      l.Sort(new MultiPropertyComparer<T>(e.SortExpression));
      // The arguments object is the one the data source holds, so clearing it means code that
      // reads it afterwards finds no pending sort.
      e.SortExpression = null;
      return l;
    }

    private class MultiPropertyComparer<T> : IComparer<T>
    {
      private IList<PropertyComparer<T>> _oComparers;

      /// <summary>
      /// Each comma-separated part becomes one key, e.g. "Name, Date DESC" gives a Name key and a
      /// descending Date key.
      /// </summary>
      public MultiPropertyComparer(string expression)
      {
        _oComparers = new List<PropertyComparer<T>>();
        foreach (string expr in expression.Split(','))
        {
          _oComparers.Add(new PropertyComparer<T>(expr.Trim()));
        }
      }

      #region IComparer<T> Members

      /// <summary>
      /// Keys are tried in order; the first non-zero result decides, and equal results on every key
      /// give 0.
      /// </summary>
      public int Compare(T x, T y)
      {
        foreach (PropertyComparer<T> comparer in _oComparers)
        {
          int iResult = comparer.Compare(x, y);
          if (iResult != 0)
            return iResult;
        }
        return 0;
      }
      #endregion
    }

    private class PropertyComparer<T> : IComparer<T>
    {
      private IFastMethodInvoker _oProperty;
      private bool _bDesc;

      public PropertyComparer(string expression)
      {
        // The suffix test is case-sensitive; "Date DESC" becomes property "Date" with descending
        // order.
        if (expression.EndsWith("DESC"))
        {
          _bDesc = true;
          expression = expression.Substring(0, expression.Length - 4).Trim();
        }
        PropertyInfo propertyInfo = typeof(T).GetProperty(expression);
        // A missing property or one whose type is not IComparable leaves _oProperty null, so this
        // key treats all items as equal.
        if (propertyInfo != null && typeof(IComparable).IsAssignableFrom(propertyInfo.PropertyType))
        {
          IFastMethodInvoker set;
          FastPropertyInvokerFactory.GetFastPropertyInvokers(propertyInfo, out _oProperty, out set);
        }
      }

      #region IComparer<T> Members

      public int Compare(T x, T y)
      {
        if (_oProperty == null)
          return 0;
        IComparable first = (IComparable)_oProperty.Invoke(x, null);
        IComparable second = (IComparable)_oProperty.Invoke(y, null);
        int iResult;
        // Null values sort before non-null ones in ascending order and after them once DESC
        // reverses the result.
        if (first == null && second == null)
          iResult = 0;
        else if (first == null && second != null)
          iResult = -1;
        else if (first != null && second == null)
          iResult = 1;
        else
          iResult = first.CompareTo(second);
        if (_bDesc)
          iResult *= -1;
        return iResult;
      }
      #endregion
    }
  }
}
