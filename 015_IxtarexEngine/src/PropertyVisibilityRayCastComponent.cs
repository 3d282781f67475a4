/*
 * Drives named float properties from the visibility value computed by the base class. Path queries
 * in an observable list are resolved into property references whenever the list is replaced or
 * changed. Each new value is then written to every matched float property.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Collections;
using Ixtarex.Util;
using System.Linq;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
	[Component("Graphics/Visibility Ray Cast", false)]
	public class PropertyVisibilityRayCastComponent : VisibilityRayCastComponent
	{
		public ObservableList<string> Queries
		{
			get
			{
				return queries;
			}
			set
			{
				// The old list is unsubscribed before the swap and the new one subscribed after,
				// so change events come only from the current list.
				if (queries != value)
				{
					if (queries != null)
					{
						queries.Changed -= Queries_Changed;
					}

					queries = value;

					UpdateQueries();

					if (queries != null)
					{
						queries.Changed += Queries_Changed;
					}
				}
			}
		}

		public PropertyVisibilityRayCastComponent()
		{
			properties = Enumerable.Empty<PropertyReference>();
			queries = new ObservableList<string>();
			queries.Changed += Queries_Changed;
		}

		private void Queries_Changed()
		{
			UpdateQueries();
		}

		private void UpdateQueries()
		{
			// A null list, an empty list or a list of only blank entries returns early and keeps
			// the previously resolved properties.
			if (queries == null || queries.Count == 0 || queries.All(q => string.IsNullOrWhiteSpace(q)))
			{
				return;
			}

			properties = Enumerable.Empty<PropertyReference>();

			foreach (var queryString in queries)
			{
				if (!string.IsNullOrWhiteSpace(queryString))
				{
					var query = new PathQuery(queryString);

					// Only queries that can match component properties contribute; Union drops
					// properties matched by more than one query.
					if (query.IsSupported(PathObjectType.Component, PathObjectType.Property))
					{
						properties = properties.Union(query.FindProperties(this));
					}
				}
			}
		}

		protected override void UpdateValue(float value)
		{
			foreach (var property in properties)
			{
				// Properties that are not float are recorded by name and skipped rather than set.
				if (property.PropertyType != typeof(float))
				{
					Error(property.FullName, $"Property '{property.FullName}' is not of type 'float'");
				}
				else
				{
					property.SetValue(value);
				}
			}
		}

		private void Error(string name, string message)
		{
			if (warnings == null)
			{
				warnings = new Ixtarex.Collections.HashSet<string>();
			}

			// The set holds each property name once, however many frames fail.
			if (!warnings.Contains(name))
			{
				warnings.Add(name);
			}
		}

		private Ixtarex.Collections.HashSet<string> warnings;
		private ObservableList<string> queries;
		private IEnumerable<PropertyReference> properties;
	}
}
