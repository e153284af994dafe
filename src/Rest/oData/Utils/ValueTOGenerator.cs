using System;
using System.Collections.Generic;
using System.Linq;
using Prirenor.Injection.Attributes;
using PrireNor.Render.JQuery.Model.Data;
using PrireNor.Web.Interfaces.PAL;
using PrivaTo.Rest.oData.Utils.Utils;
using Newtonsoft.Json.Linq;

namespace PrivaTo.Rest.oData.Utils
{
	[DefaultInterfaceImplementationAttribute(LifetimeScope = LifetimeScopeType.PerRequest)]
	public class ValueTOGenerator : IValueTOGenerator
	{
		private readonly IBACEntityManagerUtilServices _entityManagerUtil;
		private readonly ITypeFieldUtil _typeFieldUtil;

		public ValueTOGenerator(IBACEntityManagerUtilServices entityManagerUtil, ITypeFieldUtil typeFieldUtil )
		{
			this._entityManagerUtil = entityManagerUtil;
			this._typeFieldUtil = typeFieldUtil;
		}

		/// <summary>
		/// Generates the specified entity identifier.
		/// </summary>
		/// <param name="entityId">The entity identifier.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns></returns>
		public List<ValueTO> Generate(Guid entityId, JArray parameters)
		{
			var valueTo = new List<ValueTO>();
			if (parameters.Count > 0)
			{
				// Each entry needs an "xpath" key; a null parameters array throws here, while an
				// empty one returns the empty list.
				valueTo = parameters.Select(t => new ValueTO { Xpath = t["xpath"].ToString(), Value = GetTypedValue(entityId, t) }).ToList();
			}

			return valueTo;
		}

		/// <summary>
		/// Gets the type of the typed value.
		/// </summary>
		/// <param name="entityId">The entity identifier.</param>
		/// <param name="token">The token.</param>
		/// <returns></returns>
		private object GetTypedValue(Guid entityId, JToken token)
		{
			var xpath = token["xpath"].ToString();
			if (xpath == "dsbl") // to disabled attributes from update set
			{
				return Convert.ToBoolean(token["value"].ToString());
			}

			// A token with "value" is a single field; one without it is read as a grid and yields
			// a row list, even when "rows" is absent too.
			if (token["value"] != null)
			{
				var strVal = token["value"].ToString();
				try
				{
					if (strVal == string.Empty)
					{
						return null; // an empty string from the form is stored as null instead of an empty string
					}
					var type = _entityManagerUtil.GetAttribTypeAsString(entityId, xpath);
					return this._typeFieldUtil.GetValue(strVal, type);
				}
				catch//There is a type stoped is a time stamp for example when you want change it internally in the database
				{
					return strVal;
				}
			}

			var gridRows = new List<List<ValueTO>>();
			if (token["rows"] != null)
			{
				foreach (var row in token["rows"])
				{
					// A row that is null or has no "columns" is kept as a null entry, so row
					// positions are preserved.
					List<ValueTO> gridRow = null;
					if (row != null && row["columns"] != null)
					{
						// Columns go through the same conversion, so nested grids become nested
						// row lists.
						gridRow = row["columns"].Select(t => new ValueTO { Xpath = t["xpath"].ToString(), Value = GetTypedValue(entityId, t) }).ToList();
					}

					gridRows.Add(gridRow);
				}
			}

			return gridRows;
		}
	}
}
