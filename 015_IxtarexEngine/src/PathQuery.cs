/*
 * Resolves slash, colon and dot path strings against a GameObject hierarchy, yielding game
 * objects, components or property references. The nested compiler tokenizes the string and turns
 * it into one or more CompiledPath candidates. Each candidate holds a chain of object-step
 * closures, an optional component step and an optional property step. A bare name or "name.member"
 * is ambiguous, so it compiles into four candidates kept in a fixed priority order. The Find
 * methods filter candidates by start and result kind, then compose the chosen steps lazily with
 * SelectMany.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The path is compiled once in the constructor, and every Find call reuses the same candidate
    /// list.
    /// </summary>
    public class PathQuery
    {
        /// <summary>
        /// Candidates are kept in the order the compiler produced them, and that order decides
        /// which one each Find method picks.
        /// </summary>
        List<CompiledPath> compiledPaths;

        public PathQuery(string path)
        {
            compiledPaths = PathQueryCompiler.CompilePath(path).ToList();
        }

        /// <summary>
        /// True when at least one candidate can start from source and yield target.
        /// </summary>
        public bool IsSupported(PathObjectType source, PathObjectType target)
        {
            return compiledPaths.Any(p => IsSupported(p, source, target));
        }

        /// <summary>
        /// An Object source needs a candidate that also starts from an object. A Component source
        /// accepts any candidate with the right target, because object-rooted candidates can be
        /// walked from the component's GameObject, as FindProperties(Component) does. Any other
        /// source is rejected.
        /// </summary>
        bool IsSupported(CompiledPath path, PathObjectType source, PathObjectType target)
        {
            if (source == PathObjectType.Object)
            {
                return path.Source == PathObjectType.Object && path.Target == target;
            }
            else if (source == PathObjectType.Component)
            {
                return path.Target == target;
            }
            return false;
        }

        IEnumerable<CompiledPath> GetSupportedPaths(PathObjectType source, PathObjectType target)
        {
            return compiledPaths.Where(p => IsSupported(p, source, target));
        }

        public IEnumerable<GameObject> FindObjects(GameObject fromObject)
        {
            List<CompiledPath> supportedPaths = GetSupportedPaths(PathObjectType.Object, PathObjectType.Object).ToList();
            if (supportedPaths.Count == 0)
            {
                throw new InvalidOperationException("This query can't find any object.");
            }

            // Only the first qualifying candidate is used; for the bare name "enemy" that is the
            // child-object reading.
            CompiledPath path = supportedPaths.First();
            // Starting from a one-element sequence lets each step fan out through SelectMany; with
            // no steps the result is fromObject itself. Nothing runs until the caller enumerates.
            IEnumerable<GameObject> result = Enumerable.Repeat(fromObject, 1);
            foreach (Func<GameObject, IEnumerable<GameObject>> childrenSelector in path.GameObjectsSelectors)
            {
                result = result.SelectMany(childrenSelector);
            }
            return result;
        }

        public IEnumerable<Component> FindComponents(GameObject fromObject)
        {
            List<CompiledPath> supportedPaths = GetSupportedPaths(PathObjectType.Object, PathObjectType.Component).ToList();
            if (supportedPaths.Count == 0)
            {
                throw new InvalidOperationException("This query can't find any component.");
            }

            CompiledPath path = supportedPaths.First();
            IEnumerable<GameObject> result = Enumerable.Repeat(fromObject, 1);
            foreach (Func<GameObject, IEnumerable<GameObject>> childrenSelector in path.GameObjectsSelectors)
            {
                result = result.SelectMany(childrenSelector);
            }
            // Candidates reaching this line start from an object and contain a colon, so their
            // ComponentsSelector is set.
            return result.SelectMany(path.ComponentsSelector);
        }

        public IEnumerable<PropertyReference> FindProperties(GameObject fromGameObject)
        {
            List<CompiledPath> supportedPaths = GetSupportedPaths(PathObjectType.Object, PathObjectType.Property).ToList();
            if (supportedPaths.Count == 0)
            {
                throw new InvalidOperationException("This query can't find any component.");
            }

            IEnumerable<PropertyReference> result = Enumerable.Empty<PropertyReference>();
            // Candidates are tried in order and the first that yields a non-null reference wins.
            // For "hp.value" the order is member value on child objects named hp, then on
            // components named hp, then member path hp.value on the object itself.
            foreach (CompiledPath path in supportedPaths)
            {
                IEnumerable<object> enumerable;
                IEnumerable<GameObject> enumerable2 = Enumerable.Repeat(fromGameObject, 1);
                foreach (Func<GameObject, IEnumerable<GameObject>> childrenSelector in path.GameObjectsSelectors)
                {
                    enumerable2 = enumerable2.SelectMany(childrenSelector);
                }
                // A null component step means the path has no colon, so members are read from the
                // reached objects themselves.
                if (path.ComponentsSelector != null)
                {
                    enumerable = enumerable2.SelectMany(path.ComponentsSelector);
                }
                else
                {
                    enumerable = enumerable2;
                }
                // Null references are dropped, so objects lacking the member do not count as a
                // match.
                result = enumerable.Select(path.PropertySelector).Where(p => p != null);
                // Any() runs the chain once to test it, but the returned sequence is still
                // deferred, so the caller's enumeration runs the steps again.
                if (result.Any())
                {
                    return result;
                }
            }
            // Every candidate came up empty, and the empty sequence of the last one is returned.
            return result;
        }

        public IEnumerable<PropertyReference> FindProperties(Component fromComponent)
        {
            // Object-rooted candidates qualify here too, as IsSupported allows.
            List<CompiledPath> supportedPaths = GetSupportedPaths(PathObjectType.Component, PathObjectType.Property).ToList();
            if (supportedPaths.Count == 0)
            {
                throw new InvalidOperationException("This query can't find any component.");
            }

            IEnumerable<PropertyReference> result = Enumerable.Empty<PropertyReference>();
            foreach (CompiledPath path in supportedPaths)
            {
                IEnumerable<object> enumerable;

                // Component-rooted candidates, those with an empty colon segment, read members
                // from the given component directly.
                if (path.Source == PathObjectType.Component)
                {
                    enumerable = Enumerable.Repeat(fromComponent, 1);
                }
                else
                {
                    // Other candidates walk from the component's owning object, just as
                    // FindProperties(GameObject) does.
                    IEnumerable<GameObject> enumerable2 = Enumerable.Repeat(fromComponent.GameObject, 1);
                    foreach (Func<GameObject, IEnumerable<GameObject>> childrenSelector in path.GameObjectsSelectors)
                    {
                        enumerable2 = enumerable2.SelectMany(childrenSelector);
                    }

                    if (path.ComponentsSelector != null)
                    {
                        enumerable = enumerable2.SelectMany(path.ComponentsSelector);
                    }
                    else
                    {
                        enumerable = enumerable2;
                    }
                }
                result = enumerable.Select(path.PropertySelector).Where(p => p != null);
                if (result.Any())
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// SplitPropertyPath tokenizes the string and CompilePath decides whether the path is
        /// ambiguous. Prefix expands ambiguous paths, and CompileExplicitPath builds the closures
        /// for each reading.
        /// </summary>
        static class PathQueryCompiler
        {
            /// <summary>
            /// The three splitters are created together on the first SplitPropertyPath call, and
            /// the null check on this one stands for all three.
            /// </summary>
            static Regex slashRegex = null;
            static Regex colonRegex;
            static Regex dotRegex;

            /// <summary>
            /// Four readings are built by prepending a root. "hp.value" becomes "./hp.value" (child
            /// object hp), ":hp.value" (component hp), ".hp.value" (member path on the object) and
            /// ":.hp.value" (member path on the component itself). The list order is the priority
            /// the Find methods follow.
            /// </summary>
            static List<List<PathToken>> Prefix(List<PathToken> tokens)
            {
                List<List<PathToken>> prefixs = new List<List<PathToken>>();
                prefixs.Add(Combine(new PathToken('^', "."), '/', tokens).ToList());
                prefixs.Add(Combine(new PathToken('^', ""), ':', tokens).ToList());
                prefixs.Add(Combine(new PathToken('^', ""), '.', tokens).ToList());
                prefixs.Add(Combine(new[] { new PathToken('^', ""), new PathToken(':', "") }, '.', tokens).ToList());
                return prefixs;
            }

            /// <summary>
            /// The first token of tokens2 is re-emitted with the given separator, so the joined
            /// list reads as one path. If either side is empty, the other is returned unchanged.
            /// </summary>
            static IEnumerable<PathToken> Combine(IEnumerable<PathToken> tokens1, char separator, IEnumerable<PathToken> tokens2)
            {
                if (!tokens1.Any())
                {
                    return tokens2;
                }
                if (!tokens2.Any())
                {
                    return tokens1;
                }
                return tokens1
                        .Concat(new PathToken[] { new PathToken(separator, tokens2.First().Value) })
                    .Concat(tokens2.Skip(1))
                        .ToList();
            }

            /// <summary>
            /// Does the same join with one leading token; an empty tokens2 yields just token1.
            /// </summary>
            static IEnumerable<PathToken> Combine(PathToken token1, char separator, IEnumerable<PathToken> tokens2)
            {
                if (!tokens2.Any())
                {
                    return new List<PathToken> { token1 };
                }
                return new PathToken[] { token1 }
                        .Concat(
                            new PathToken[] { new PathToken(separator, tokens2.First().Value) }
                        )
                        .Concat(tokens2.Skip(1))
                    .ToList();
            }

            public static IEnumerable<CompiledPath> CompilePath(string path)
            {
                List<PathToken> tokens = SplitPropertyPath(path);
                // A single segment such as "enemy", or a non-empty first segment followed by a dot
                // such as "hp.value", could name an object, a component or a member, so every
                // reading is compiled. Paths with a slash, a colon or an empty first segment are
                // explicit.
                if (tokens.Count == 1 || tokens[0].Value != "" && tokens[1].Separator == '.')
                {
                    return Prefix(tokens).Select(CompileExplicitPath);
                }
                else
                {
                    return new[] { CompileExplicitPath(tokens) };
                }
            }

            /// <summary>
            /// Target is Property if any '.' token exists, otherwise Component if any ':' token
            /// exists, otherwise Object.
            /// </summary>
            static CompiledPath CompileExplicitPath(List<PathToken> tokens)
            {
                int colonIndex = tokens.FindIndex(t => t.Separator == ':');
                int dotIndex = tokens.FindIndex(t => t.Separator == '.');
                bool hasColon = colonIndex != -1;
                bool hasProperty = dotIndex != -1;
                // An empty segment before a slash, as in "/level/enemy", means the walk starts at
                // the world root.
                bool rootRelative = tokens.Count > 1 && tokens[0].Value == "" && tokens[1].Separator == '/';
                CompiledPath compiledPath = default(CompiledPath);
                compiledPath.Target = (hasProperty ? PathObjectType.Property : hasColon ? PathObjectType.Component : PathObjectType.Object);
                compiledPath.Source = PathObjectType.Object;

                // An empty colon segment, as in ":.hp", roots the path at a component passed in by
                // the caller, so no object steps are built.
                if (hasColon && tokens[colonIndex].Value == "")
                {
                    compiledPath.Source = PathObjectType.Component;
                }
                if (compiledPath.Source == PathObjectType.Object)
                {
                    compiledPath.GameObjectsSelectors = new List<Func<GameObject, IEnumerable<GameObject>>>();
                    if (rootRelative)
                    {
                        compiledPath.GameObjectsSelectors.Add((GameObject o) => {
                            return Enumerable.Repeat(o.World.Root, 1);
                        });
                    }
                    // Object segments are those before the first colon, or before the first dot
                    // when there is no colon; for "a/b:c.d" they are a and b.
                    int objectTokenCount = hasColon ? colonIndex : (hasProperty ? dotIndex : tokens.Count);
                    for (int i = 0; i < objectTokenCount; i++)
                    {
                        // Empty segments, such as the root marker's first token, add no step.
                        if (tokens[i].Value != "")
                        {
                            compiledPath.GameObjectsSelectors.Add(BuildLocalFindObjects(tokens[i].Value));
                        }
                    }
                }

                // Only object-rooted paths that name a component get a component step;
                // component-rooted paths use the given component instead.
                if (compiledPath.Target != PathObjectType.Object && compiledPath.Source != PathObjectType.Component && hasColon)
                {
                    compiledPath.ComponentsSelector = BuildLocalFindComponents(tokens[colonIndex].Value);
                }

                if (compiledPath.Target == PathObjectType.Property)
                {
                    // The member chain is every dot segment in order, so "a:c.d.e" gives d, e.
                    compiledPath.PropertySelector = BuildLocalFindProperty(
                        tokens
                            .Where(t => t.Separator == '.')
                            .Select(t => t.Value)
                    );
                }

                return compiledPath;
            }

            /// <summary>
            /// One object segment maps to one step. "." stays on the object and ".." moves to the
            /// parent, or to nothing when there is no parent. "*" yields direct children and "**"
            /// AllChildren. A plain name matches child names exactly, and anything else is a glob.
            /// </summary>
            static Func<GameObject, IEnumerable<GameObject>> BuildLocalFindObjects(string path)
            {
                if (path == '.'.ToString())
                {
                    return (GameObject o) => {
                        return new GameObject[] { o };
                    };
                }
                if (path == "..")
                {
                    return (GameObject o) => {
                        if (o.Parent == null)
                        {
                            return Enumerable.Empty<GameObject>();
                        }
                        return new GameObject[] { o.Parent };
                    };
                }
                if (path == "*")
                {
                    return (GameObject o) => {
                        return o.Children;
                    };
                }
                if (path == "**")
                {
                    return (GameObject o) => {
                        return o.AllChildren;
                    };
                }
                if (path.IndexOfAny(new[] { '*', '?' }) == -1)
                {
                    return (GameObject o) => {
                        return o.Children.Where(c => c.Name == path);
                    };
                }
                else
                {
                    // Escape turns * and ? into \* and \?, which become .* and exactly one
                    // character. The anchors force a whole-name match, so "en?my*" becomes
                    // ^en.{1}my.*$, matching "enemy2" but not "myenemy".
                    string escapedPath = Regex.Escape(path);
                    escapedPath = escapedPath.Replace(@"\*", ".*");
                    escapedPath = escapedPath.Replace(@"\?", ".{1}");
                    Regex regex = new Regex("^" + escapedPath + "$");
                    return (GameObject o) => {
                        return o.Children.Where(c => regex.IsMatch(c.Name));
                    };
                }
            }

            /// <summary>
            /// Component segments follow the same scheme as object segments, with
            /// "&lt;TypeName&gt;" added to select components by type.
            /// </summary>
            static Func<GameObject, IEnumerable<Component>> BuildLocalFindComponents(string path)
            {
                if (path == "*")
                {
                    return (GameObject o) => {
                        return o.Components;
                    };
                }
                if (path == "**")
                {
                    return (GameObject o) => {
                        return o.AllComponents;
                    };
                }
                // A length above 2 requires at least one character between the angle brackets.
                if (path.Length > 2 && path[0] == '<' && path[path.Length - 1] == '>')
                {
                    string escapedPath = path.Substring(1, path.Length - 2);
                    Type type = TypeUtil.GetType(escapedPath);
                    // An unresolvable type name compiles to a step that yields nothing rather than
                    // failing.
                    if (type == null)
                    {
                        return (GameObject o) => {
                            return Enumerable.Empty<Component>();
                        };
                    }
                    return (GameObject o) => {
                        // IsAssignableFrom also matches components of derived types.
                        return o.Components.Where(c => type.IsAssignableFrom(c.GetType()));
                    };
                }
                if (path.IndexOfAny(new[] { '*', '?' }) == -1)
                {
                    return (GameObject o) => {
                        return o.Components.Where(c => c.Name == path);
                    };
                }
                else
                {
                    string escapedPath = Regex.Escape(path);
                    escapedPath = escapedPath.Replace(@"\*", ".*");
                    escapedPath = escapedPath.Replace(@"\?", ".{1}");
                    Regex regex = new Regex("^" + escapedPath + "$");
                    return (GameObject o) => {
                        return o.Components.Where(c => regex.IsMatch(c.Name));
                    };
                }
            }

            /// <summary>
            /// Member resolution is left to PropertyReference.FromNames for each object or
            /// component reached, with the same captured name sequence every time.
            /// </summary>
            static Func<object, PropertyReference> BuildLocalFindProperty(IEnumerable<string> path)
            {
                return (object o) => {
                    return PropertyReference.FromNames(o, path);
                };
            }

            static List<PathToken> SplitPropertyPath(string path)
            {
                if (slashRegex == null)
                {
                    // The capturing groups make Split keep separators in its output, so text and
                    // separators alternate; '/+' treats a run of slashes as one separator.
                    slashRegex = new Regex(string.Format("({0}+)", '/'), RegexOptions.Compiled);
                    colonRegex = new Regex(string.Format("({0})", ':'), RegexOptions.Compiled);
                    dotRegex = new Regex(string.Format(@"(\{0})", '.'), RegexOptions.Compiled);
                }
                string[] splitBySlash = slashRegex.Split(path);
                // Only the text after the last slash is split further, so colons and dots before
                // it stay inside object names.
                string[] splitByColon = colonRegex.Split(splitBySlash.Last());
                string lastSegment = splitByColon.Last();
                // A final segment of exactly "." or "..", with no colon, is an object step, not a
                // member access, so it is not split on dots.
                string[] splitByDot = splitByColon.Length == 1 && (lastSegment == "." || lastSegment == "..")
                    ? new[] { lastSegment }
                    : dotRegex.Split(lastSegment);

                // A "^" separator is prepended for the first segment. For "a/b:c.d" the array is ^
                // a / b : c . d, which pairs into (^,a) (/,b) (:,c) (.,d).
                string[] array = new[] { "^" }
                    .Concat(splitBySlash.Take(splitBySlash.Length - 1))
                    .Concat(splitByColon.Take(splitByColon.Length - 1))
                    .Concat(splitByDot).ToArray();
                List<PathToken> tokens = new List<PathToken>();
                for (int i = 0; i < array.Length / 2; i++)
                {
                    // Only the first character of a separator is kept, so "//" is stored as '/'.
                    tokens.Add(new PathToken(array[i * 2][0], array[i * 2 + 1]));
                }
                return tokens;
            }

            /// <summary>
            /// Component paths share the property tokenizer's grammar.
            /// </summary>
            static List<PathToken> SplitComponentPath(string path)
            {
                return SplitPropertyPath(path);
            }

            /// <summary>
            /// A path segment paired with the separator that preceded it, '^' for the first.
            /// </summary>
            struct PathToken
            {
                public char Separator;
                public string Value;

                public PathToken(char separator, string value)
                {
                    this.Separator = separator;
                    this.Value = value;
                }
            }
        }

        struct CompiledPath
        {
            public PathObjectType Target;

            public PathObjectType Source;

            /// <summary>
            /// This is null for component-rooted candidates and may be empty, in which case the
            /// walk stays on the start object.
            /// </summary>
            public List<Func<GameObject, IEnumerable<GameObject>>> GameObjectsSelectors;

            /// <summary>
            /// This is null unless the path is object-rooted and contains a colon.
            /// </summary>
            public Func<GameObject, IEnumerable<Component>> ComponentsSelector;

            /// <summary>
            /// This is null unless Target is Property.
            /// </summary>
            public Func<object, PropertyReference> PropertySelector;
        }
    }
}
