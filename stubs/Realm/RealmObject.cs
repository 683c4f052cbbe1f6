// Stand-in for Realm: the object base classes and the primary-key attribute of the app's cache types.
namespace Realms;

public abstract class RealmObject { }

public abstract class EmbeddedObject { }

[AttributeUsage(AttributeTargets.Property)]
public class PrimaryKeyAttribute : Attribute { }
