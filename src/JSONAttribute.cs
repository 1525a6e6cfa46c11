/*
 * Declares attributes for fields and properties, all sharing the JSONAttribute base; only JSONName
 * stores a value, a name string.
 */
using System;

public class JSONAttribute : Attribute {

}

/// <summary>
/// Each subclass may be applied only to properties and fields.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class JSONValue : JSONAttribute {

}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class JSONOptional : JSONAttribute {
	
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class JSONContainerKey : JSONAttribute {
	
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class JSONName : JSONAttribute {
	public string name;
	public JSONName(string name) {
		this.name = name;
	}
}
