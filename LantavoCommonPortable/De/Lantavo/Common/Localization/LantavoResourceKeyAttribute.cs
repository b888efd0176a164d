using System;
using System.Globalization;
using System.Reflection;

namespace De.Lantavo.Common.Localization
{
  /// <summary>
  /// Only one key per member is allowed; lookups below still use SingleOrFirstOrDefault, so
  /// inherited duplicates resolve to the first one with a warning.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false)]
  public sealed class LantavoResourceKeyAttribute :
    Attribute
  {
    public string ResourceKey { get; private set; }
    public string ResourceKeyHint { get; private set; }

    public LantavoResourceKeyAttribute(string resourceKey, string resourceKeyHint)
    {
      this.ResourceKey = resourceKey;
      this.ResourceKeyHint = resourceKeyHint;
    }

    /// <summary>
    /// Without an explicit hint, the attribute's own type name is used as the hint.
    /// </summary>
    public LantavoResourceKeyAttribute(string resourceKey) : this(resourceKey, nameof(LantavoResourceKeyAttribute)) { }

    /// <summary> Constructs a LantavoResourceKeyAttribute with the search ResourceKey determined by a root type, a member path and a language purpose. </summary>
    /// <param name="root"> The root type for the member path. </param>
    /// <param name="path"> The member path. </param>
    /// <param name="purpose"> The language purpose. </param>
    public LantavoResourceKeyAttribute(Type root, string path, LantavoLocalizationPurpose purpose)
      : this(
          LantavoLocalization.GetResourceKeyForMember(root, path, purpose, _Context),
          LantavoLocalizationReport.GetResourceKeyHintForMember(root, path, purpose, _Context)
        ) { }

    public LantavoResourceKeyAttribute(Type root, string path) : this(root, path, LantavoLocalizationPurpose.Label) { }

    /// <summary> Gets the localized string for this attribute in the specified culture. </summary>
    /// <param name="culture"> The culture to use. </param>
    /// <returns> The localized string (built with the resource key and its hint).
    /// If a result is missing, a message will be built describing the issue. </returns>
    public string GetLocalizedString(CultureInfo culture) => LantavoLocalization.GetLocalizedString(culture, this.ResourceKey, this.ResourceKeyHint);

    /// <summary>
    /// Must be a compile-time constant because it is read inside a constructor initializer, before
    /// any instance exists.
    /// </summary>
    private const LantavoLocalizationContext _Context = LantavoLocalizationContext.General;

    public static LantavoResourceKeyAttribute GetAttribute(
      Type ownerType,
      string memberName
    )
    {
      MemberInfo member = null;
      if (ownerType != null && memberName != null)
      {
        // Null owner or name skips the lookup and yields null; overloaded members with the same
        // name resolve to the first one and trace a warning.
        member = ownerType.GetMember(memberName).SingleOrFirstOrDefault(x =>
          LantavoCommonToolsForLocalization.Trace(
            LantavoLocalizationTracingLevel.Warning,
            "No or more than one member with name {0} in {1}.",
            memberName, ownerType.Name)
        );
      }

      LantavoResourceKeyAttribute result = GetResourceKeyAttribute(member);
      return result;
    }

    public static LantavoResourceKeyAttribute GetResourceKeyAttribute(MemberInfo memberInfo)
    {
      LantavoResourceKeyAttribute result = null;
      if (memberInfo != null)
      {
        // Inherited attributes are included, so an override can see the key declared on its base
        // member.
        result = memberInfo.GetCustomAttributes(typeof(LantavoResourceKeyAttribute), true).SingleOrFirstOrDefault(x =>
          LantavoCommonToolsForLocalization.Trace(
            LantavoLocalizationTracingLevel.Warning,
            "No or more than one {2} for member {0} in {1}.",
            memberInfo.Name, memberInfo.ReflectedType.Name, nameof(LantavoResourceKeyAttribute))
           ) as LantavoResourceKeyAttribute;
      }

      return result;
    }
  }
}
