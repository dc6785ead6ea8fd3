using System;
using System.Collections.Generic;
using System.Linq;

namespace com.weldelia.ee.schema.fsa;

// A content model as a nondeterministic automaton from state 0 to the final state. An edge reads an element
// (its name as an EQName) or any element a Wildcard allows; an edge without a label reads nothing.
public class FiniteStateMachine
{
    private readonly List<(int from, object label, int to)> edges = new List<(int, object, int)>();
    private int states = 1, final;
    private bool approximated;
    public static FiniteStateMachine build(Particle particle, int[] occurrenceLimits)
    {
        var m = new FiniteStateMachine();
        m.final = m.add(particle, 0, occurrenceLimits);
        return m;
    }
    private int edge(int from, object label, int to = -1)
    {
        edges.Add((from, label, to = to < 0 ? states++ : to));
        return to;
    }
    // Adds the occurrences of a particle after state s and gives the state after them; counts beyond the limits are approximated.
    private int add(Particle p, int s, int[] limits)
    {
        int min = Math.Min(p.minOccurs, limits[0]), max = p.maxOccurs < 0 || p.maxOccurs > limits[1] ? -1 : p.maxOccurs;
        approximated |= min != p.minOccurs || max != p.maxOccurs;
        for (int i = 0; i < min; i++) s = term(p, s, limits);
        if (max < 0)
        {
            s = edge(s, null);
            edge(term(p, s, limits), null, s);
        }
        for (int i = min; i < max; i++) s = edge(s, null, term(p, s, limits));
        return s;
    }
    private int term(Particle p, int s, int[] limits)
    {
        if (!(p is ModelGroupParticle g)) return edge(s, p.term is Declaration d ? (d.refName ?? d.name).getEQName() : p.term);
        var parts = g.group.particles().ToList();
        int end = states++;
        switch (g.group.getCompositorName())
        {
            case "choice":
                foreach (var c in parts) edge(add(c, edge(s, null), limits), null, end);
                return end;
            case "all":
                // a state for each set of the particles already seen
                var at = new Dictionary<int, int> { [0] = s };
                for (int seen = 0; seen < 1 << parts.Count; seen++)
                {
                    if (!at.TryGetValue(seen, out int from)) continue;
                    for (int i = 0; i < parts.Count; i++)
                        if ((seen >> i & 1) == 0) edge(term(parts[i], from, limits), null, at.TryGetValue(seen | 1 << i, out int to) ? to : at[seen | 1 << i] = states++);
                    if (parts.Where((q, i) => (seen >> i & 1) == 0).All(q => q.minOccurs == 0)) edge(from, null, end);
                }
                return end;
            default:
                foreach (var c in parts) s = add(c, s, limits);
                return edge(s, null, end);
        }
    }
    private HashSet<int> closure(IEnumerable<int> start)
    {
        var set = new HashSet<int>(start);
        for (var todo = new Stack<int>(set); todo.Count > 0;)
        {
            int s = todo.Pop();
            foreach (var e in edges)
                if (e.from == s && e.label == null && set.Add(e.to)) todo.Push(e.to);
        }
        return set;
    }
    private HashSet<int> step(HashSet<int> set, string element) => closure(edges.Where(e => set.Contains(e.from)
        && (e.label is Wildcard w ? w.allows(element.Substring(2, element.IndexOf('}') - 2)) : element.Equals(e.label))).Select(e => e.to));
    // Null if every element sequence the derived machine accepts is accepted by the base machine; else a message
    // naming a sequence that is not, starting with "?" where an approximated occurrence count may be the cause.
    // The elements tried are those the machines name and, for each namespace, one that neither names.
    public static string subsumesMachine(FiniteStateMachine baseMachine, FiniteStateMachine derived, SchemaCompiler compiler)
    {
        var labels = baseMachine.edges.Concat(derived.edges).Select(e => e.label).ToList();
        var names = labels.OfType<string>().ToList();
        var uris = names.Select(n => n.Substring(2, n.IndexOf('}') - 2)).Concat(labels.OfType<Wildcard>().SelectMany(w => w.names)).Append("").Append("##other");
        var alphabet = names.Concat(uris.Select(u => "Q{" + u + "}*")).Distinct().ToList();
        var seen = new HashSet<string>();
        var queue = new Queue<(HashSet<int> b, HashSet<int> d, string path)>();
        queue.Enqueue((baseMachine.closure(new[] { 0 }), derived.closure(new[] { 0 }), ""));
        while (queue.Count > 0)
        {
            var (b, d, path) = queue.Dequeue();
            if (d.Count == 0 || !seen.Add(string.Join(",", b.OrderBy(i => i)) + "/" + string.Join(",", d.OrderBy(i => i)))) continue;
            string problem = b.Count == 0 ? "The element sequence (" + path + ") is allowed by the derived type but not by the base type"
                : d.Contains(derived.final) && !b.Contains(baseMachine.final) ? "The content may end after (" + path + ") in the derived type but not in the base type" : null;
            if (problem != null) return (baseMachine.approximated || derived.approximated ? "?" : "") + problem;
            foreach (string a in alphabet) queue.Enqueue((baseMachine.step(b, a), derived.step(d, a), path.Length == 0 ? a : path + ", " + a));
        }
        return null;
    }
}
