/*
 * Models user-defined simple types from a schema, atomic restrictions and list types, each
 * carrying facets that are checked against the base when the schema is compiled and then tested
 * against every value parsed. Compilation starts at validate, which hands check to once. check
 * resolves the base by name or keeps the inline one, validates a user-defined base first, and then
 * has each facet check itself against that base. At validation time getTypedValue parses the text
 * through the base type, or for a direct list through the item type for each token. The result
 * then goes to checkFacets, which throws if any facet rejects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.type;
using net.sf.saxon.value;
using CharSequence = java.lang.CharSequence;

namespace com.weldelia.ee.schema;

// A simple type derived by restriction (with facets) or by list.
public abstract class UserSimpleType : SchemaStructure, SimpleType, UserSchemaComponent
{
    /// <summary>
    /// Name from the base attribute; null when the base was given inline, in which case the reader
    /// has already set baseType.
    /// </summary>
    internal StructuredQName baseName;
    /// <summary>
    /// Resolved base; check overwrites it with the resolved type and leaves it null when that type
    /// is not simple.
    /// </summary>
    internal SimpleType baseType;
    /// <summary>
    /// Facets in document order; all enumeration values of one restriction share a single
    /// EnumerationFacetSet.
    /// </summary>
    internal readonly List<Facet> facets = new List<Facet>();
    public abstract AtomicSequence getTypedValue(CharSequence value, NamespaceResolver resolver, ConversionRules rules);
    public bool validate(SchemaCompiler compiler) => once(compiler, () => check(compiler));
    internal virtual bool check(SchemaCompiler compiler)
    {
        // A named base is looked up through resolve, with xs:anySimpleType passed as its third
        // argument; an unnamed base keeps the inline type.
        SchemaType b = baseName == null ? baseType : resolve(baseName, compiler, AnySimpleType.getInstance());
        // A named base that resolved to nothing returns false with no message here; any other
        // non-simple or missing base is reported as needing a simple base type.
        if ((baseType = b as SimpleType) == null) return b == null && baseName != null ? false : fail(compiler, getDescription() + " needs a simple base type");
        // A user-defined base is validated first so that its own base and facets are settled
        // before this type's facets are checked against it.
        if (baseType is UserSimpleType u && !u.validate(compiler)) return false;
        // All facets are checked even after one throws, so each bad facet gets its own message.
        bool ok = true;
        foreach (Facet f in facets)
            try { f.checkFacetRestriction(this, baseType, compiler); }
            catch (SchemaException e) { ok = fail(compiler, e.getMessage()); }
        return ok;
    }
    /// <summary>
    /// A single atomic value is tested with testAtomicValue and any other sequence with
    /// testListValue; the message joins the item strings with spaces, so a list of 1, 2 and 3
    /// prints as "1 2 3".
    /// </summary>
    internal AtomicSequence checkFacets(AtomicSequence value) => facets.All(f => value is AtomicValue v ? f.testAtomicValue(v) : f.testListValue(value)) ? value
        : throw new ValidationFailure("The value " + string.Join(" ", Enumerable.Range(0, value.getLength()).Select(i => value.itemAt(i).getStringValue())) + " does not satisfy the facets of " + getDescription()).makeException();
}

/// <summary>
/// The primitive type and string converter come from the base, which check requires to be atomic,
/// so the casts in these members rely on check having succeeded.
/// </summary>
public class UserAtomicType : UserSimpleType, AtomicType
{
    public bool isAtomicType() => true;
    public int getPrimitiveType() => ((AtomicType)baseType).getPrimitiveType();
    public AtomicType getPrimitiveItemType() => ((AtomicType)baseType).getPrimitiveItemType();
    public StringConverter getStringConverter(ConversionRules rules) => getPrimitiveItemType().getStringConverter(rules);
    /// <summary>
    /// Returns the first facet that is an instance of the given class, or null when there is none.
    /// </summary>
    public Facet getFacet(java.lang.Class facetClass) => facets.FirstOrDefault(facetClass.isInstance);
    /// <summary>
    /// The base parses first, which applies the base's own facets when it is user-defined, and then
    /// this type's facets are applied on top.
    /// </summary>
    public override AtomicSequence getTypedValue(CharSequence value, NamespaceResolver resolver, ConversionRules rules) => checkFacets(baseType.getTypedValue(value, resolver, rules));
    /// <summary>
    /// base.check runs first so that baseType is resolved before it is tested for being atomic.
    /// </summary>
    internal override bool check(SchemaCompiler compiler) => base.check(compiler) && (baseType is AtomicType || fail(compiler, "The base type of " + getDescription() + " is not atomic"));
}

// A list of items of the item type; a restriction of a list type takes its item type from the base.
public class UserListType : UserSimpleType
{
    /// <summary>
    /// Name from the itemType attribute of xs:list; itemType holds an inline item type or, after
    /// check, the resolved one.
    /// </summary>
    internal StructuredQName itemTypeName;
    internal SimpleType itemType;
    internal override bool check(SchemaCompiler compiler)
    {
        // With neither base name nor base type this is a direct xs:list: the item type is resolved
        // from its name unless an inline one was read, a user-defined item type must itself
        // validate, and a built-in one passes if it is simple.
        if (baseName == null && baseType == null)
            return (itemType ??= itemTypeName == null ? null : resolve(itemTypeName, compiler, null) as SimpleType) is UserSimpleType u ? u.validate(compiler)
                : itemType != null || fail(compiler, "The item type of " + getDescription() + " must be a simple type");
        // For a restriction of a list, once the base checks out, the item type is copied from the
        // base, which must be a UserListType.
        return base.check(compiler) && ((itemType = (baseType as UserListType)?.itemType) != null || fail(compiler, "The base type of " + getDescription() + " is not a list type"));
    }
    /// <summary>
    /// A restriction parses through its base list, which applies the base facets, and then adds its
    /// own. A direct list splits on whitespace and drops empty tokens, then types each token with
    /// the item type, so "1  2 " gives two items.
    /// </summary>
    public override AtomicSequence getTypedValue(CharSequence value, NamespaceResolver resolver, ConversionRules rules) => checkFacets(baseType is UserListType b ? b.getTypedValue(value, resolver, rules)
        : new AtomicArray(value.toString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => (AtomicValue)itemType.getTypedValue(CharSequence.Cast(s), resolver, rules))));
}

/// <summary>
/// One facet of a restriction: name and value for reporting, a compile-time check against the base,
/// and a test of each typed value during validation.
/// </summary>
public abstract class Facet
{
    internal bool @fixed;
    public abstract string getName();
    public abstract string getValue();
    public bool isFixed() => @fixed;
    public abstract void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler);
    public abstract bool testAtomicValue(AtomicValue value);
    /// <summary>
    /// By default a list passes when every item passes the atomic test; an empty list always
    /// passes.
    /// </summary>
    public virtual bool testListValue(AtomicSequence value)
    {
        for (var i = value.iterator(); i.hasNext();)
            if (!testAtomicValue((AtomicValue)i.next())) return false;
        return true;
    }
    /// <summary>
    /// Exposes the facet as a function item over properties: "class" gives the name, "value" the
    /// value, "fixed" the flag, and any other property null.
    /// </summary>
    public virtual Function getFacetAsFunctionItem() => ComponentProperties.function(p => p == "class" ? getName() : p == "value" ? getValue() : p == "fixed" ? isFixed() : null);
}

// The enumeration facets of one restriction, as values of the base type.
public class EnumerationFacetSet : Facet
{
    /// <summary>
    /// Lexical values as written, in document order; typedValues gains one entry for each when
    /// checkFacetRestriction runs.
    /// </summary>
    internal readonly List<string> values = new List<string>();
    private readonly List<AtomicValue> typedValues = new List<AtomicValue>();
    public override string getName() => "enumeration";
    public override string getValue() => string.Join(" ", values);
    /// <summary>
    /// Until checkFacetRestriction has run, typedValues is empty and every value is rejected.
    /// </summary>
    public override bool testAtomicValue(AtomicValue value) => typedValues.Contains(value);
    /// <summary>
    /// Returns the stored value equal to the given one so that equal values can share one instance,
    /// or the argument itself if none matches.
    /// </summary>
    public AtomicValue getSharedInstance(AtomicValue value) => typedValues.Find(v => v.Equals(value)) ?? value;
    public override void checkFacetRestriction(UserSimpleType type, SimpleType @base, SchemaCompiler compiler)
    {
        // Each value is parsed by the base type with no namespace resolver, so testAtomicValue
        // compares values of the base type; the first invalid value stops the loop with a
        // SchemaException naming it.
        foreach (string v in values)
            try { typedValues.Add(@base.getTypedValue(CharSequence.Cast(v), null, compiler.getConfiguration().getConversionRules()) as AtomicValue); }
            catch (XPathException e) { throw new SchemaException("The enumeration value " + v + " is not valid for " + @base.getDescription() + ": " + e.getMessage()); }
    }
}

public class TotalDigitsFacet : DigitsFacet
{
    public override string getName() => "totalDigits";
    public override void setValue(string value) => setNumericValue(parse(value, 1, getName()));
    /// <summary>
    /// Accepts only an integer of at least min, which is 1 for totalDigits and 0 for
    /// fractionDigits; "0" for totalDigits throws a SchemaException naming the facet.
    /// </summary>
    internal static int parse(string value, int min, string facet) => int.TryParse(value, out int n) && n >= min ? n
        : throw new SchemaException("The value of " + facet + " must be an integer of at least " + min + ", not " + value);
}

public class FractionDigitsFacet : DigitsFacet
{
    public override string getName() => "fractionDigits";
    public override void setValue(string value) => setNumericValue(TotalDigitsFacet.parse(value, 0, getName()));
}
