/*
 * Models compiled schema components and validates them in place. PreparedSchema keys its
 * components by a kind and an EQName, and its validate calls each component's validate. That
 * validation resolves names to types and declarations, flattens model groups, and applies
 * complex-type extension and restriction. It also queues automata and identity-constraint type
 * checks on the SchemaCompiler. SchemaStructure.once guards components such as complex types
 * against repeated or circular validation through their status. Identity constraints parse
 * selectors and fields into a small XPath subset, and SchemaModelSerializer writes components out
 * with generated ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using com.weldelia.config;
using com.weldelia.ee.schema.fsa;
using com.weldelia.ee.schema.sdoc;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.functions;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;
using ValidationStatus = net.sf.saxon.type.SchemaComponent.ValidationStatus;

namespace com.weldelia.ee.schema;

/// <summary>
/// PreparedSchema.validate visits every component that implements this; a false result marks the
/// component invalid.
/// </summary>
public interface UserSchemaComponent
{
    bool validate(SchemaCompiler compiler);
}

// A schema component: its name, the document that declares it, and how far its validation has got.
public abstract class SchemaStructure : Location
{
    private EnterpriseConfiguration config;
    internal string systemId;
    internal StructuredQName name;
    internal ValidationStatus status;
    public EnterpriseConfiguration getConfiguration() => config;
    public void setConfiguration(EnterpriseConfiguration config) => this.config = config;
    public string getSystemId() => systemId;
    /// <summary>
    /// No line information is kept, so -1 is always reported.
    /// </summary>
    public int getLineNumber() => -1;
    public virtual ValidationStatus getValidationStatus() => status;
    /// <summary>
    /// Example: an unnamed SimpleType gives "an anonymous simple type". Any other unnamed
    /// component, even a wildcard, is described as a complex type.
    /// </summary>
    public virtual string getDescription() => name?.getEQName() ?? "an anonymous " + (this is SimpleType ? "simple" : "complex") + " type";
    internal bool fail(SchemaCompiler compiler, string message)
    {
        compiler.error(message, this);
        // Always returns false, so callers can write ok = fail(...) or end a || chain with it.
        return false;
    }
    // Validates the component once; meeting it again while it is being validated means its definition is circular.
    internal bool once(SchemaCompiler compiler, Func<bool> check)
    {
        // A component already VALIDATED or INVALID is not checked again; its stored result is
        // returned.
        if (status == ValidationStatus.VALIDATING) return fail(compiler, "The definition of " + getDescription() + " is circular");
        if (status == ValidationStatus.UNVALIDATED)
        {
            // Set before the check runs, so that a recursive reference back to this component is
            // caught by the test above.
            status = ValidationStatus.VALIDATING;
            status = check() ? ValidationStatus.VALIDATED : ValidationStatus.INVALID;
        }
        return status == ValidationStatus.VALIDATED;
    }
    // A built-in type of the XSD namespace or a type of the schema being compiled; a missing type in a type
    // hierarchy is taken as the given most general type where the configuration allows dangling references.
    internal SchemaType resolve(StructuredQName type, SchemaCompiler compiler, SchemaType dangling)
    {
        string local = type.getLocalPart();
        // Names outside the XSD namespace are looked up among the prepared schema's types. In the
        // XSD namespace, anyType and anySimpleType are special-cased, and every other name goes to
        // the built-in atomic types.
        SchemaType t = type.getURI() != XSDSchema.NS ? compiler.getPreparedSchema().getType(type)
            : local == "anyType" ? UserComplexType.anyType : local == "anySimpleType" ? AnySimpleType.getInstance() : BuiltInAtomicType.getSchemaType(local);
        // Example: a missing base with anyType as the dangling type resolves to anyType when
        // dangling references are allowed. With a null dangling type, a missing type always goes
        // on to the error path.
        if (t != null || dangling != null && compiler.isAllowDanglingReferences()) return t ?? dangling;
        // The error is raised only when the compiler says missing components of this kind should
        // be reported; null is returned either way.
        if (compiler.reportMissingComponent("type", type)) compiler.error("The type " + type.getEQName() + " is not defined", this);
        return null;
    }
}

public class PreparedSchema
{
    /// <summary>
    /// Keys are a kind word, a space and the EQName, such as "type " or "element " followed by the
    /// EQName. getType and getElement return null for a missing key or for a component of another
    /// class.
    /// </summary>
    internal readonly Dictionary<string, SchemaStructure> components = new Dictionary<string, SchemaStructure>();
    private readonly List<GlobalParam> globalParams = new List<GlobalParam>();
    internal SchemaType getType(StructuredQName name) => components.GetValueOrDefault("type " + name.getEQName()) as SchemaType;
    public Declaration getElement(StructuredQName name) => components.GetValueOrDefault("element " + name.getEQName()) as Declaration;
    public void addGlobalParam(GlobalParam param) => globalParams.Add(param);
    // The components of both schemas; a component read twice from the same document is kept once.
    public static PreparedSchema merge(PreparedSchema a, PreparedSchema b)
    {
        var m = new PreparedSchema();
        // A key found in both schemas is allowed only when both components come from the same
        // system id, and then the one from a is kept; otherwise merging throws.
        foreach (var c in a.components.Concat(b.components))
            if (!m.components.TryAdd(c.Key, c.Value) && m.components[c.Key].getSystemId() != c.Value.getSystemId())
                throw new SchemaException("Duplicate definition of the " + c.Key);
        // Global parameters are concatenated without removing duplicates.
        m.globalParams.AddRange(a.globalParams.Concat(b.globalParams));
        return m;
    }
    // Validates the components, then type-checks the identity constraints their element declarations queued.
    public bool validate(SchemaCompiler compiler)
    {
        int errors = compiler.getErrorCount();
        // The non-short-circuit & makes every component validate even after one has failed, so all
        // errors are reported in one run.
        bool valid = components.Values.OfType<UserSchemaComponent>().Aggregate(true, (ok, c) => c.validate(compiler) & ok);
        // Runs after all components have been validated, so every queued constraint sees its
        // owner's resolved type.
        compiler.typeCheckIdentityConstraints();
        // Also false when an error was reported during the run even though every component
        // returned true.
        return valid && compiler.getErrorCount() == errors;
    }
}

public class SingleNamespaceSchema : PreparedSchema { }

// An element or attribute declaration, or a reference to a global element declaration (the target); an element's identity constraints
// are queued for type checking against its type.
public class Declaration : SchemaStructure, UserSchemaComponent
{
    internal StructuredQName refName, typeName;
    internal SchemaType type;
    internal Declaration target;
    public readonly List<IdentityConstraint> constraints = new List<IdentityConstraint>();
    /// <summary>
    /// A reference matches by the referenced name, a local declaration by its own name.
    /// </summary>
    internal bool declares(NodeInfo node) => ConstraintPath.named(refName ?? name, node);
    public bool validate(SchemaCompiler compiler)
    {
        // A reference resolves its target among the global elements. If none is found, it still
        // passes when the compiler does not ask for missing elements to be reported. A reference
        // never queues identity constraints.
        if (refName != null)
            return (target = compiler.getPreparedSchema().getElement(refName)) != null || !compiler.reportMissingComponent("element", refName)
                || fail(compiler, "The element " + refName.getEQName() + " is not declared");
        // A named type is resolved with no dangling fallback. An anonymous type is validated when
        // it is a user component; otherwise it counts as valid, including when it is absent.
        bool ok = typeName != null ? (type = resolve(typeName, compiler, null)) != null : !(type is UserSchemaComponent t) || t.validate(compiler);
        // Constraints are queued even when the type failed to resolve; they then carry a null
        // type.
        foreach (IdentityConstraint c in constraints) compiler.addPendingTypeCheck(new IdentityConstraintReference { target = c }, type);
        return ok;
    }
}

// A namespace constraint: the namespaces listed in names ("" for no namespace) are allowed, or, if negated, all others.
public class Wildcard : SchemaStructure, UserSchemaComponent
{
    /// <summary>
    /// A new wildcard starts negated with no names, so it allows every namespace.
    /// </summary>
    internal bool negated = true, inexpressible;
    internal readonly HashSet<string> names = new HashSet<string>();
    internal string processContents = "strict";
    /// <summary>
    /// Example: negated with {"a"} allows "b" but not "a"; not negated with {""} allows only names
    /// in no namespace.
    /// </summary>
    public bool allows(string uri) => names.Contains(uri) != negated;
    public bool isInexpressible() => inexpressible;
    public bool validate(SchemaCompiler compiler) => processContents is "strict" or "lax" or "skip" || fail(compiler, "processContents must be strict, lax or skip, not " + processContents);
    // The union of two wildcards; XSD 1.0 has no way to write a negation that allows names in no namespace.
    internal Wildcard union(Wildcard other, int languageVersion)
    {
        // The result is negated if either side is; processContents and systemId are taken from
        // this wildcard.
        var w = new Wildcard { negated = negated || other.negated, processContents = processContents, systemId = systemId };
        w.setConfiguration(getConfiguration());
        // n is a negated side when there is one, and s is the other side.
        var (n, s) = negated ? (this, other) : (other, this);
        w.names.UnionWith(n.names);
        // Both sides positive: the names unite. Both negated: the excluded sets intersect, so
        // not{a,b} with not{b,c} gives not{b}. One side negated: its excluded set minus the
        // positive names, so not{a,b} with {b} gives not{a}.
        if (!w.negated) w.names.UnionWith(s.names);
        else if (s.negated) w.names.IntersectWith(s.names);
        else w.names.ExceptWith(s.names);
        // Example: below version 11, not{"a"} is flagged inexpressible, while not{"a", ""} and
        // not{} are not.
        w.inexpressible = languageVersion < 11 && w.negated && w.names.Count > 0 && !w.names.Contains("");
        return w;
    }
    /// <summary>
    /// Any other property name yields null, which the function returns as an empty sequence.
    /// </summary>
    public Function getComponentAsFunction() => ComponentProperties.function(p => p == "class" ? "wildcard" : p == "process contents" ? processContents : null);
}

// The properties of a schema component, as a function item that takes the name of a property.
internal sealed class ComponentProperties : Callable
{
    private readonly Func<string, object> property;
    private ComponentProperties(Func<string, object> property) { this.property = property; }
    internal static Function function(Func<string, object> property) => new CallableFunction(1, new ComponentProperties(property), SchemaComponent.COMPONENT_FUNCTION_TYPE);
    /// <summary>
    /// The property is named by the string value of the argument's first item. Strings and booleans
    /// become atomic values; anything else, null included, becomes the empty sequence.
    /// </summary>
    public Sequence call(XPathContext context, Sequence[] arguments) => property(arguments[0].head().getStringValue()) switch
    {
        string s => new StringValue(java.lang.CharSequence.Cast(s)),
        bool b => BooleanValue.get(b),
        _ => EmptySequence.getInstance()
    };
}

// An occurrence of an element declaration or a wildcard (the term) in a content model; maxOccurs -1 is unbounded.
public class Particle
{
    /// <summary>
    /// Defaults to exactly once; minOccurs 0 alone makes the particle emptiable.
    /// </summary>
    internal int minOccurs = 1, maxOccurs = 1;
    internal SchemaStructure term;
    private bool vulnerable;
    public virtual bool isEmptiable() => minOccurs == 0;
    public void setVulnerable(bool vulnerable) => this.vulnerable = vulnerable;
    public virtual void markVulnerableSubParticles() { }
    /// <summary>
    /// The occurrence check and the term's validation both run (non-short-circuit &amp;). Example:
    /// minOccurs 3 with maxOccurs 2 fails, while maxOccurs -1 skips the comparison. The term must
    /// be a UserSchemaComponent, or the cast throws.
    /// </summary>
    internal bool validate(SchemaCompiler compiler) => (maxOccurs < 0 || minOccurs <= maxOccurs || term.fail(compiler, "minOccurs must not be greater than maxOccurs"))
        & ((UserSchemaComponent)term).validate(compiler);
}

public class ModelGroupParticle : Particle
{
    public ModelGroupParticle(ModelGroup group) { term = group; }
    internal ModelGroup group => (ModelGroup)term;
    public override bool isEmptiable() => minOccurs == 0 || group.isEmptiable();
    /// <summary>
    /// Passes true when this particle may occur other than exactly once, including unbounded (-1).
    /// </summary>
    public override void markVulnerableSubParticles() => group.markVulnerableSubParticles(maxOccurs != 1);
}

// A sequence or all group; choices are ChoiceModelGroup.
public class ModelGroup : SchemaStructure, UserSchemaComponent
{
    internal string compositor = "sequence";
    /// <summary>
    /// Holds Particle objects; validate replaces it with the flattened list.
    /// </summary>
    protected internal java.util.ArrayList contentModel = new java.util.ArrayList();
    internal IEnumerable<Particle> particles() => contentModel.items.Cast<Particle>();
    public virtual string getCompositorName() => compositor;
    /// <summary>
    /// A group is emptiable when every particle is, so a group with no particles counts as
    /// emptiable.
    /// </summary>
    public virtual bool isEmptiable() => particles().All(p => p.isEmptiable());
    /// <summary>
    /// A group of at most one particle, or a sequence inside a sequence, is treated as adding
    /// nothing to its container.
    /// </summary>
    public virtual bool isPointless(ModelGroup container) => contentModel.size() <= 1 || getCompositorName() == "sequence" && container.getCompositorName() == "sequence";
    public virtual void markVulnerableSubParticles(bool isRepeatable) { foreach (var p in particles()) p.markVulnerableSubParticles(); }
    /// <summary>
    /// includeThis false asks only about nested groups; nested groups are always checked with true.
    /// </summary>
    public bool containsAll(bool includeThis) => includeThis && getCompositorName() == "all" || particles().Any(p => p is ModelGroupParticle g && g.group.containsAll(true));
    // Validates the particles; a group inside that adds nothing to this one is replaced by its own particles.
    public virtual bool validate(SchemaCompiler compiler)
    {
        bool ok = true;
        var flat = new java.util.ArrayList();
        foreach (var p in particles())
        {
            ok &= p.validate(compiler);
            // Only a group that occurs exactly once is inlined. Because p.validate ran first, the
            // inner group is already flattened, so nesting collapses fully. Example: sequence(a,
            // sequence(b, c)) becomes sequence(a, b, c).
            if (p is ModelGroupParticle g && g.minOccurs == 1 && g.maxOccurs == 1 && g.group.isPointless(this)) flat.items.AddRange(g.group.contentModel.items);
            else flat.add(p);
        }
        contentModel = flat;
        return ok;
    }
}

public class UserComplexType : SchemaStructure, ComplexType, UserSchemaComponent
{
    /// <summary>
    /// The root of the type hierarchy, shared and already validated. Its content is any number of
    /// elements from any namespace, processed laxly, and its wildcard has no configuration or
    /// system id.
    /// </summary>
    internal static readonly UserComplexType anyType = new UserComplexType
    {
        name = new StructuredQName("xs", XSDSchema.NS, "anyType"), status = ValidationStatus.VALIDATED,
        particle = new Particle { term = new Wildcard { processContents = "lax" }, minOccurs = 0, maxOccurs = -1 }
    };
    internal StructuredQName baseName;
    internal string derivation;
    internal bool simple;
    internal readonly ContentType content = new ContentType();
    /// <summary>
    /// The particle is stored in content, so setting it here also changes the content type.
    /// </summary>
    internal Particle particle { get => content.particle; set => content.particle = value; }
    internal readonly List<Declaration> attributes = new List<Declaration>(), prohibited = new List<Declaration>();
    internal AttributeWildcard attributeWildcard;
    private FiniteStateMachine machine;
    public bool isSimpleContent() => content.simpleTypeDefinition != null;
    public SchemaType getSimpleContentType() => content.simpleTypeDefinition;
    public FiniteStateMachine getFiniteStateMachine() => machine;
    // The declared type of a child element or an attribute of an element of this type, where this type declares it.
    internal SchemaType typeOf(NodeInfo node) => node.getNodeKind() == 2 ? attributes.Find(a => a.declares(node))?.type : declared(particle, node)?.type;
    /// <summary>
    /// Searches depth-first through nested model groups and takes the first match; a matching
    /// reference yields its target global declaration.
    /// </summary>
    private static Declaration declared(Particle p, NodeInfo node) => p?.term is ModelGroup g ? g.particles().Select(q => declared(q, node)).FirstOrDefault(d => d != null)
        : p?.term is Declaration d && d.declares(node) ? d.target ?? d : null;
    public void makeAutomaton(SchemaCompiler compiler)
    {
        // Particles are marked before the automaton is built, and an existing automaton is kept
        // rather than rebuilt. Needs a content particle; validate schedules only types that have
        // one.
        particle.markVulnerableSubParticles();
        machine ??= FiniteStateMachine.build(particle, compiler.getOccurrenceLimits());
    }
    public bool validate(SchemaCompiler compiler) => once(compiler, () =>
    {
        // An absent particle counts as valid.
        bool ok = particle?.validate(compiler) != false;
        // A group particle left empty after flattening means empty content.
        if (particle is ModelGroupParticle g && g.group.contentModel.isEmpty()) particle = null;
        foreach (var a in attributes) ok &= a.validate(compiler);
        // A missing base falls back to anyType where dangling references are allowed.
        SchemaType b = baseName == null ? null : resolve(baseName, compiler, anyType);
        if (b is UserComplexType c)
        {
            // The base is validated first, so its attributes and particle are final before they
            // are copied; once skips a repeat and reports a cycle.
            ok &= c.validate(compiler);
            // A type with simple content takes the simple content type of its complex base; a base
            // without one is an error.
            if (simple && (content.simpleTypeDefinition = c.content.simpleTypeDefinition) == null) ok = fail(compiler, "The base of a type with simple content must have simple content");
            // Restriction inherits each base attribute that this type neither redeclares nor
            // prohibits, compared by reference or own name; inherited attributes go first.
            if (derivation == "restriction") attributes.InsertRange(0, c.attributes.Where(a => !attributes.Concat(prohibited).Any(d => Equals(d.refName ?? d.name, a.refName ?? a.name))));
            if (derivation == "extension")
            {
                // Extension inherits every base attribute ahead of its own, with no duplicate
                // check.
                attributes.InsertRange(0, c.attributes);
                // The content becomes a new sequence group holding the base particle and then this
                // one; if either particle is missing, the other is used as it is.
                particle = particle == null ? c.particle : c.particle == null ? particle : new ModelGroupParticle(new ModelGroup { contentModel = { items = { c.particle, particle } } });
                Wildcard w = attributeWildcard?.getWildcard(), v = c.attributeWildcard?.getWildcard();
                // If only this type has an attribute wildcard it stays; if only the base has one
                // it is inherited; if both have one, their union is used.
                if (v != null) attributeWildcard = w == null ? c.attributeWildcard : new AttributeWildcard(w.union(v, compiler.getLanguageVersion())) { systemId = systemId };
            }
            else if (particle == null ? c.particle?.isEmptiable() == false : c.particle == null)
                ok = fail(compiler, "The content model of " + getDescription() + " is not a valid restriction of the " + (particle == null ? "non-emptiable" : "empty") + " content model of " + c.getDescription());
            else if (particle != null)
            {
                // For any derivation other than extension, empty content needs an emptiable base
                // and non-empty content needs a base with content. When both have content, the
                // check is deferred to an automaton comparison, so the base's automaton is
                // scheduled as well.
                compiler.scheduleAutomaton(c);
                compiler.scheduleAutomatonCheck(c, this);
            }
        }
        else if (b != null) ok &= simple ? (content.simpleTypeDefinition = b as SimpleType) != null : fail(compiler, "The base of a type with complex content must be a complex type");
        else ok &= baseName == null;
        // An absent attribute wildcard counts as valid.
        ok &= attributeWildcard?.validate(compiler) != false;
        // Every type that ends up with content gets an automaton scheduled, including content
        // inherited by extension.
        if (particle != null) compiler.scheduleAutomaton(this);
        return ok;
    });
}

// An xs:unique, xs:key or xs:keyref of an element declaration (the owner); type checking gives it the type of the owner's elements.
public abstract class IdentityConstraint : SchemaStructure
{
    internal Declaration owner;
    internal SchemaType type;
    internal ConstraintPath selector;
    internal readonly List<ConstraintPath> fields = new List<ConstraintPath>();
    /// <summary>
    /// Example: a Key named k is described as "key " followed by its EQName.
    /// </summary>
    public override string getDescription() => GetType().Name.ToLowerInvariant() + " " + base.getDescription();
    public virtual void typeCheck(SchemaCompiler compiler, SchemaType contextItemType)
    {
        // The selector is parsed first and may not contain an attribute step, while fields may end
        // with one. Every path is parsed even after an earlier one fails.
        type = contextItemType;
        foreach (ConstraintPath p in fields.Prepend(selector))
            if (!p.parse(p != selector)) compiler.error("The XPath " + p.text + " of the " + getDescription() + " is outside the subset allowed in identity constraints", this);
    }
}

public class Unique : IdentityConstraint { }

public class Key : Unique { }

public class KeyRef : IdentityConstraint
{
    internal StructuredQName refer;
    internal Unique target;
    public override void typeCheck(SchemaCompiler compiler, SchemaType contextItemType)
    {
        base.typeCheck(compiler, contextItemType);
        // Looks up the referred constraint under its "identity constraint " key; only a Unique, or
        // a Key since Key derives from Unique, is accepted.
        if ((target = compiler.getPreparedSchema().components.GetValueOrDefault("identity constraint " + refer?.getEQName()) as Unique) == null)
            compiler.error("The " + getDescription() + " refers to " + refer?.getEQName() + ", which is not a key or unique constraint", this);
    }
}

// A selector or field of an identity constraint in the XPath subset: alternatives ("|") of child steps ("." for the context node),
// perhaps after ".//"; a field's may end with an attribute step. A step's name may be "*" (any name) or "prefix:*" (any name in that namespace).
public class ConstraintPath
{
    internal readonly string text;
    private readonly NamespaceMap namespaces;
    /// <summary>
    /// One entry per alternative: whether it began with ".//", its element steps in order, and its
    /// final attribute step, if any.
    /// </summary>
    private readonly List<(bool deep, List<StructuredQName> steps, StructuredQName attribute)> alternatives = new List<(bool, List<StructuredQName>, StructuredQName)>();
    public ConstraintPath(string text, NamespaceMap namespaces) { this.text = text; this.namespaces = namespaces; }
    /// <summary>
    /// A "*" local name with no prefix matches any name, and "p:*" matches any name in p's
    /// namespace. Otherwise both the local name and the namespace must match. A null name never
    /// matches.
    /// </summary>
    internal static bool named(StructuredQName q, NodeInfo node) => q != null && (q.getLocalPart() == "*" ? q.getPrefix() == "" || q.getURI() == node.getURI()
        : q.getLocalPart() == node.getLocalPart() && q.getURI() == node.getURI());
    internal bool parse(bool field)
    {
        // Each '|' starts a new alternative, which is parsed on its own.
        foreach (string alternative in text.Split('|'))
        {
            string a = alternative.Trim();
            bool deep = a.StartsWith(".//");
            var steps = new List<StructuredQName>();
            StructuredQName attribute = null;
            // Steps are split on '/' after any ".//" prefix. "." steps are dropped, so "." alone
            // gives no steps and stands for the context node.
            foreach (string step in (deep ? a.Substring(3) : a).Split('/').Select(s => s.Trim()).Where(s => s != "."))
            {
                // Group 1 marks an attribute step, group 2 holds the prefix, and group 3 holds the
                // local name or "*".
                Match m = Regex.Match(step, @"^(?:child::|(@|attribute::))?(?:(\w[\w.-]*):)?(\w[\w.-]*|\*)$");
                // A step that does not match the pattern gives a null URI, and so does a prefix
                // the map cannot resolve.
                string uri = m.Success ? namespaces.getURIForPrefix(m.Groups[2].Value, false) : null;
                // Parsing fails on a malformed step, an unresolved prefix, any step after an
                // attribute step, or an attribute step in a selector.
                if (uri == null || attribute != null || m.Groups[1].Length > 0 && !field) return false;
                var q = new StructuredQName(m.Groups[2].Value, uri, m.Groups[3].Value);
                if (m.Groups[1].Length > 0) attribute = q;
                else steps.Add(q);
            }
            // An alternative is recorded only once all its steps parse; alternatives recorded
            // earlier stay even if a later one fails.
            alternatives.Add((deep, steps, attribute));
        }
        return true;
    }
    /// <summary>
    /// True when at least one alternative ends on an element rather than an attribute.
    /// </summary>
    internal bool selectsElements() => alternatives.Any(a => a.attribute == null);
    // Whether the path selects the last of the open nodes (or an attribute of it) from the node before index from.
    internal bool selects(List<NodeInfo> open, int from, NodeInfo attribute = null) => alternatives.Any(a => (attribute == null ? a.attribute == null : named(a.attribute, attribute))
        && (a.deep ? open.Count - from >= a.steps.Count : open.Count - from == a.steps.Count) && a.steps.Select((q, i) => named(q, open[open.Count - a.steps.Count + i])).All(b => b));
}

public class IdentityConstraintReference
{
    internal IdentityConstraint target;
    public IdentityConstraint getTarget() => target;
}

// Writes schema components as elements of the schema component model namespace, giving each component an id.
public class SchemaModelSerializer
{
    public const string NAMESPACE = "http://ns.weldelia.com/schema-component-model";
    private readonly System.Xml.XmlWriter writer;
    private readonly Dictionary<object, string> ids = new Dictionary<object, string>();
    public SchemaModelSerializer(System.Xml.XmlWriter writer) { this.writer = writer; }
    /// <summary>
    /// Ids are given in first-seen order as C0, C1 and so on; asking again for the same component
    /// returns its existing id. isGlobal plays no part.
    /// </summary>
    public string getId(object component, bool isGlobal) => ids.TryGetValue(component, out string id) ? id : ids[component] = "C" + ids.Count;
    /// <summary>
    /// Elements are written in the component model namespace; each startElement must be balanced by
    /// an endElement.
    /// </summary>
    public void startElement(string name) => writer.WriteStartElement(name, NAMESPACE);
    public void emitAttribute(string name, string value) => writer.WriteAttributeString(name, value);
    public void endElement() => writer.WriteEndElement();
}
