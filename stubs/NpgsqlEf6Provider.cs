// Stand-in: a minimal Entity Framework 6 provider for PostgreSQL over Npgsql (no EF6 provider for PostgreSQL is available as a package here).
//
// Pieces: NpgsqlServices (DbProviderServices), NpgsqlProviderManifest (store types), NpgsqlSqlGenerator (command trees -> SQL),
// NpgsqlConnectionFactory and NpgsqlDbConfiguration (wiring). Identifiers are double-quoted and keep their case;
// tables are "Schema"."Table" from the store entity set. Only the query shapes listed in the generator are supported;
// anything else throws NotSupportedException naming the node or function.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Npgsql;
using NpgsqlTypes;

namespace Stubs.Npgsql
{
    /// <summary>Wires the provider into EF6: name it in config via codeConfigurationType.</summary>
    public class NpgsqlDbConfiguration : DbConfiguration
    {
        public NpgsqlDbConfiguration()
        {
            SetProviderServices("Npgsql", NpgsqlServices.Instance);
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
            SetDatabaseInitializer<DbContext>(null);
        }
    }

    /// <summary>Makes <c>new DbContext(connectionString)</c> open an Npgsql connection.</summary>
    public class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString);
        }
    }

    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is fixed in this stub. The EntityFramework6.Npgsql package instead opens
            // the connection and returns the server's version string, so here the connection is
            // never touched at this point.
            return "15";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The token is ignored and one shared manifest serves every server version, whereas
            // the package builds a manifest for the token it is given.
            return NpgsqlProviderManifest.Instance;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new NpgsqlSqlGenerator(command).Generate(commandTree);
            return CreateCommandDefinition(command);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = NpgsqlTypeMap.NormalizeValue(value) ?? DBNull.Value;
        }
    }

    /// <summary>Store type names and Npgsql parameter types by EDM primitive kind.</summary>
    internal static class NpgsqlTypeMap
    {
        public static PrimitiveTypeKind Kind(TypeUsage type)
        {
            var edmType = type.EdmType;
            var enumType = edmType as EnumType;
            if (enumType != null) edmType = enumType.UnderlyingType;
            var primitive = edmType as PrimitiveType;
            if (primitive == null) throw new NotSupportedException("Npgsql EF6 provider: non-primitive type '" + edmType.FullName + "' is not supported.");
            return primitive.PrimitiveTypeKind;
        }

        public static string StoreTypeName(TypeUsage type)
        {
            return StoreTypeName(Kind(type));
        }

        public static string StoreTypeName(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Byte: return "int2";
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.String: return "text";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.Binary: return "bytea";
                // DateTimeOffset falls through to this throw, whereas the package maps it to
                // timestamptz.
                default: throw new NotSupportedException("Npgsql EF6 provider: primitive type " + kind + " is not supported.");
            }
        }

        public static NpgsqlDbType DbType(TypeUsage type)
        {
            switch (Kind(type))
            {
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Byte: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Interval;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default: throw new NotSupportedException("Npgsql EF6 provider: parameter type " + Kind(type) + " is not supported.");
            }
        }

        /// <summary>Enums become their underlying integer; everything else passes through.</summary>
        public static object NormalizeValue(object value)
        {
            if (value is Enum) return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            return value;
        }
    }

    public class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public static readonly NpgsqlProviderManifest Instance = new NpgsqlProviderManifest();

        /// <summary>
        /// Only these twelve store types are listed, and GetEdmType throws for any other name. The
        /// package's manifest also covers types such as varchar, char, date, time and timestamptz.
        /// </summary>
        private const string ManifestXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""int2"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""1073741823"" DefaultValue=""1073741823"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""false"" />
        <FixedLength DefaultValue=""false"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""numeric"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""255"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""255"" DefaultValue=""2"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""float4"" PrimitiveTypeKind=""Single"" />
    <Type Name=""float8"" PrimitiveTypeKind=""Double"" />
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""interval"" PrimitiveTypeKind=""Time"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""uuid"" PrimitiveTypeKind=""Guid"" />
    <Type Name=""bytea"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""1073741823"" DefaultValue=""1073741823"" Constant=""false"" />
        <FixedLength DefaultValue=""false"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        public NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        public override bool SupportsInExpression()
        {
            return true;
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every request throws ProviderIncompatibleException, including those for the store
            // schema definition and mapping, which the package answers with its own XML.
            throw new ProviderIncompatibleException("Npgsql EF6 provider: store schema information ('" + informationType + "') is not available.");
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            PrimitiveType edm;
            if (!StoreTypeNameToEdmPrimitiveType.TryGetValue(storeType.EdmType.Name, out edm))
                throw new NotSupportedException("Npgsql EF6 provider: unknown store type '" + storeType.EdmType.Name + "'.");
            return WithFacets(edm, storeType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var name = NpgsqlTypeMap.StoreTypeName(edmType);
            return WithFacets(StoreTypeNameToStorePrimitiveType[name], edmType);
        }

        /// <summary>Builds a type usage of <paramref name="target"/> carrying the length/precision facets of <paramref name="source"/>.</summary>
        private static TypeUsage WithFacets(PrimitiveType target, TypeUsage source)
        {
            switch (target.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                {
                    var maxLength = IntFacet(source, "MaxLength");
                    return maxLength.HasValue
                        ? TypeUsage.CreateStringTypeUsage(target, true, false, maxLength.Value)
                        : TypeUsage.CreateStringTypeUsage(target, true, false);
                }
                case PrimitiveTypeKind.Binary:
                {
                    var maxLength = IntFacet(source, "MaxLength");
                    return maxLength.HasValue
                        ? TypeUsage.CreateBinaryTypeUsage(target, false, maxLength.Value)
                        : TypeUsage.CreateBinaryTypeUsage(target, false);
                }
                case PrimitiveTypeKind.Decimal:
                {
                    var precision = IntFacet(source, "Precision");
                    var scale = IntFacet(source, "Scale");
                    return precision.HasValue && scale.HasValue
                        ? TypeUsage.CreateDecimalTypeUsage(target, (byte)precision.Value, (byte)scale.Value)
                        : TypeUsage.CreateDecimalTypeUsage(target);
                }
                default:
                    return TypeUsage.CreateDefaultTypeUsage(target);
            }
        }

        private static int? IntFacet(TypeUsage type, string name)
        {
            Facet facet;
            if (!type.Facets.TryGetValue(name, false, out facet) || facet.IsUnbounded || facet.Value == null) return null;
            return Convert.ToInt32(facet.Value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Turns EF6 command trees into PostgreSQL. Each relational node builds on the SELECT of its input when that keeps the
    /// meaning (e.g. Project over Sort/Limit stays one statement so ORDER BY survives), otherwise the input becomes a
    /// subquery aliased with the binding's variable name. Joins are emitted inline and a variable bound to a join row
    /// resolves to a scope of the joined aliases.
    /// </summary>
    internal sealed class NpgsqlSqlGenerator
    {
        private sealed class Select
        {
            public string From;
            public object Row; // string alias ("" = unqualified) or Dictionary<string, object> for a join row
            public List<string> Columns; // null = SELECT *
            public readonly List<string> Where = new List<string>();
            public List<string> GroupBy;
            public string OrderBy, Limit, Offset;
            public bool Distinct;

            public bool IsPlain { get { return Columns == null && Limit == null && Offset == null && !Distinct; } }

            public string ToSql()
            {
                var sb = new StringBuilder("SELECT ");
                if (Distinct) sb.Append("DISTINCT ");
                sb.Append(Columns == null ? "*" : string.Join(", ", Columns));
                if (From != null) sb.Append(" FROM ").Append(From);
                if (Where.Count > 0) sb.Append(" WHERE ").Append(string.Join(" AND ", Where));
                if (GroupBy != null && GroupBy.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", GroupBy));
                if (OrderBy != null) sb.Append(" ORDER BY ").Append(OrderBy);
                if (Limit != null) sb.Append(" LIMIT ").Append(Limit);
                if (Offset != null) sb.Append(" OFFSET ").Append(Offset);
                return sb.ToString();
            }
        }

        private readonly NpgsqlCommand _command;
        private readonly Dictionary<string, object> _vars = new Dictionary<string, object>();
        private bool _parameterizeConstants;
        private int _aliasCount;

        public NpgsqlSqlGenerator(NpgsqlCommand command)
        {
            _command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            foreach (var p in tree.Parameters)
                _command.Parameters.Add(new NpgsqlParameter(p.Key, NpgsqlTypeMap.DbType(p.Value)));

            var query = tree as DbQueryCommandTree;
            if (query != null) return ToSql(Relation(query.Query), query.Query);

            _parameterizeConstants = true; // DML values travel as parameters
            var insert = tree as DbInsertCommandTree;
            if (insert != null) return Insert(insert);
            var update = tree as DbUpdateCommandTree;
            if (update != null) return Update(update);
            var delete = tree as DbDeleteCommandTree;
            if (delete != null) return "DELETE FROM " + Target(delete.Target) + " WHERE " + Expr(delete.Predicate);
            throw new NotSupportedException("Npgsql EF6 provider: command tree " + tree.GetType().Name + " is not supported.");
        }

        // ---------------------------------------------------------------- modification commands

        private string Target(DbExpressionBinding target)
        {
            _vars[target.VariableName] = "";
            return Table((DbScanExpression)target.Expression);
        }

        private string Insert(DbInsertCommandTree tree)
        {
            var table = Target(tree.Target);
            var columns = new List<string>();
            var values = new List<string>();
            foreach (DbSetClause set in tree.SetClauses)
            {
                columns.Add(Quote(((DbPropertyExpression)set.Property).Property.Name));
                values.Add(Expr(set.Value));
            }
            var sql = "INSERT INTO " + table + (columns.Count == 0
                ? " DEFAULT VALUES"
                : " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", values) + ")");
            return sql + Returning(tree.Returning);
        }

        private string Update(DbUpdateCommandTree tree)
        {
            var table = Target(tree.Target);
            var sets = new List<string>();
            foreach (DbSetClause set in tree.SetClauses)
                sets.Add(Quote(((DbPropertyExpression)set.Property).Property.Name) + " = " + Expr(set.Value));
            if (sets.Count == 0)
            {
                // Nothing to change but EF still wants the row touched (concurrency check / RETURNING): assign a column to itself.
                var entity = (EntityType)((DbScanExpression)tree.Target.Expression).Target.ElementType;
                var column = entity.Properties.FirstOrDefault(p => !entity.KeyMembers.Contains(p)) ?? entity.Properties.First();
                sets.Add(Quote(column.Name) + " = " + Quote(column.Name));
            }
            return "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + Expr(tree.Predicate) + Returning(tree.Returning);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + string.Join(", ", ProjectionColumns(returning));
        }

        // ---------------------------------------------------------------- relational nodes

        private string ToSql(Select select, DbExpression relation)
        {
            var alias = select.Row as string;
            if (select.Columns == null && alias != null)
            {
                var element = ((CollectionType)relation.ResultType.EdmType).TypeUsage.EdmType as StructuralType;
                if (element != null)
                    select.Columns = element.Members.OfType<EdmProperty>().Select(p => Column(alias, p.Name)).ToList();
            }
            return select.ToSql();
        }

        private Select Wrap(Select select, string alias)
        {
            return new Select { From = "(" + select.ToSql() + ") AS " + Quote(alias), Row = alias };
        }

        private string NewAlias()
        {
            return "t__" + (++_aliasCount).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The SELECT a binding's consumer extends: reused if <paramref name="reuse"/> allows, else wrapped as a subquery.</summary>
        private Select Input(DbExpression expression, string variable, Func<Select, bool> reuse)
        {
            Select select;
            var scan = expression as DbScanExpression;
            if (scan != null)
                select = new Select { From = Table(scan) + " AS " + Quote(variable), Row = variable };
            else
            {
                select = Relation(expression);
                if (!reuse(select)) select = Wrap(select, variable);
            }
            _vars[variable] = select.Row;
            return select;
        }

        private Select Relation(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                {
                    var alias = NewAlias();
                    return new Select { From = Table((DbScanExpression)e) + " AS " + Quote(alias), Row = alias };
                }
                case DbExpressionKind.Filter:
                {
                    var filter = (DbFilterExpression)e;
                    var select = Input(filter.Input.Expression, filter.Input.VariableName, s => s.IsPlain);
                    select.Where.Add(Expr(filter.Predicate));
                    return select;
                }
                case DbExpressionKind.Project:
                {
                    var project = (DbProjectExpression)e;
                    var select = Input(project.Input.Expression, project.Input.VariableName, s => s.Columns == null && !s.Distinct);
                    if (project.Projection is DbVariableReferenceExpression) return select;
                    select.Columns = ProjectionColumns(project.Projection);
                    return select;
                }
                case DbExpressionKind.Sort:
                {
                    var sort = (DbSortExpression)e;
                    var select = Input(sort.Input.Expression, sort.Input.VariableName, s => s.IsPlain);
                    select.OrderBy = OrderBy(sort.SortOrder);
                    return select;
                }
                case DbExpressionKind.Skip:
                {
                    var skip = (DbSkipExpression)e;
                    var select = Input(skip.Input.Expression, skip.Input.VariableName, s => s.IsPlain);
                    select.OrderBy = OrderBy(skip.SortOrder);
                    select.Offset = Expr(skip.Count);
                    return select;
                }
                case DbExpressionKind.Limit:
                {
                    var limit = (DbLimitExpression)e;
                    var select = Relation(limit.Argument);
                    if (select.Limit != null) select = Wrap(select, NewAlias());
                    select.Limit = Expr(limit.Limit);
                    return select;
                }
                case DbExpressionKind.Distinct:
                {
                    var select = Relation(((DbDistinctExpression)e).Argument);
                    if (select.Distinct || select.Limit != null || select.Offset != null || select.OrderBy != null)
                        select = Wrap(select, NewAlias());
                    select.Distinct = true;
                    return select;
                }
                case DbExpressionKind.GroupBy:
                    return GroupBy((DbGroupByExpression)e);
                case DbExpressionKind.InnerJoin:
                case DbExpressionKind.LeftOuterJoin:
                case DbExpressionKind.FullOuterJoin:
                case DbExpressionKind.CrossJoin:
                {
                    var scope = new Dictionary<string, object>();
                    return new Select { From = JoinSql(e, scope), Row = scope };
                }
                case DbExpressionKind.NewInstance:
                    return CollectionConstructor((DbNewInstanceExpression)e);
                default:
                    // Set operations such as UnionAll, Intersect and Except reach this throw,
                    // while the package translates them to UNION ALL, INTERSECT and EXCEPT.
                    throw new NotSupportedException("Npgsql EF6 provider: relational expression '" + e.ExpressionKind + "' is not supported.");
            }
        }

        private Select GroupBy(DbGroupByExpression group)
        {
            var select = Input(group.Input.Expression, group.Input.VariableName, s => s.IsPlain && s.OrderBy == null);
            _vars[group.Input.GroupVariableName] = select.Row;
            var row = (RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType;
            var columns = new List<string>();
            var groupBy = new List<string>();
            var i = 0;
            foreach (var key in group.Keys)
            {
                var sql = Expr(key);
                columns.Add(sql + " AS " + Quote(row.Properties[i++].Name));
                if (!(key is DbConstantExpression)) groupBy.Add(sql); // a literal in GROUP BY would mean a column ordinal
            }
            foreach (var aggregate in group.Aggregates)
            {
                var function = aggregate as DbFunctionAggregate;
                if (function == null || function.Function.NamespaceName != "Edm")
                    throw new NotSupportedException("Npgsql EF6 provider: aggregate '" + aggregate.GetType().Name + "' is not supported.");
                string name;
                switch (function.Function.Name)
                {
                    case "Count": case "BigCount": name = "count"; break;
                    case "Sum": case "Min": case "Max": case "Avg": name = function.Function.Name.ToLowerInvariant(); break;
                    default: throw new NotSupportedException("Npgsql EF6 provider: aggregate function Edm." + function.Function.Name + " is not supported.");
                }
                var call = name + "(" + (function.Distinct ? "DISTINCT " : "") + Expr(function.Arguments[0]) + ")";
                // PostgreSQL widens count/sum/avg; cast back to the type EF expects to read.
                columns.Add("CAST(" + call + " AS " + NpgsqlTypeMap.StoreTypeName(function.ResultType) + ") AS " + Quote(row.Properties[i++].Name));
            }
            select.Columns = columns;
            select.GroupBy = groupBy;
            return select;
        }

        private string JoinSql(DbExpression e, Dictionary<string, object> scope)
        {
            var cross = e as DbCrossJoinExpression;
            if (cross != null)
                return string.Join(" CROSS JOIN ", cross.Inputs.Select(b => JoinInput(b, scope)));
            var join = (DbJoinExpression)e;
            var left = JoinInput(join.Left, scope);
            var right = JoinInput(join.Right, scope);
            var keyword = join.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                : join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT OUTER JOIN " : " FULL OUTER JOIN ";
            return left + keyword + right + " ON " + Expr(join.JoinCondition);
        }

        private string JoinInput(DbExpressionBinding binding, Dictionary<string, object> scope)
        {
            string sql;
            object row;
            var e = binding.Expression;
            if (e is DbScanExpression)
            {
                sql = Table((DbScanExpression)e) + " AS " + Quote(binding.VariableName);
                row = binding.VariableName;
            }
            else if (e is DbJoinExpression || e is DbCrossJoinExpression)
            {
                var inner = new Dictionary<string, object>();
                sql = "(" + JoinSql(e, inner) + ")";
                row = inner;
            }
            else
            {
                sql = "(" + ToSql(Relation(e), e) + ") AS " + Quote(binding.VariableName);
                row = binding.VariableName;
            }
            _vars[binding.VariableName] = row;
            scope[binding.VariableName] = row;
            return sql;
        }

        /// <summary>A literal collection (e.g. EF's single-row table) as a UNION ALL of SELECTs without FROM.</summary>
        private Select CollectionConstructor(DbNewInstanceExpression e)
        {
            var element = ((CollectionType)e.ResultType.EdmType).TypeUsage;
            var rows = e.Arguments.Select(a => "SELECT " + string.Join(", ", ProjectionColumns(a))).ToList();
            if (rows.Count == 0)
            {
                var row = element.EdmType as RowType;
                var nulls = row == null
                    ? new[] { "CAST(NULL AS " + NpgsqlTypeMap.StoreTypeName(element) + ") AS \"X\"" }
                    : row.Properties.Select(p => "CAST(NULL AS " + NpgsqlTypeMap.StoreTypeName(p.TypeUsage) + ") AS " + Quote(p.Name));
                rows.Add("SELECT " + string.Join(", ", nulls) + " WHERE FALSE");
            }
            var alias = NewAlias();
            return new Select { From = "(" + string.Join(" UNION ALL ", rows) + ") AS " + Quote(alias), Row = alias };
        }

        private List<string> ProjectionColumns(DbExpression projection)
        {
            var instance = projection as DbNewInstanceExpression;
            var type = projection.ResultType.EdmType as StructuralType;
            if (instance == null || type == null)
                return new List<string> { Expr(projection) + " AS \"X\"" };
            var members = type.Members.OfType<EdmProperty>().ToList();
            return instance.Arguments.Select((a, i) => Expr(a) + " AS " + Quote(members[i].Name)).ToList();
        }

        private string OrderBy(IEnumerable<DbSortClause> keys)
        {
            // NULLS FIRST/LAST keeps SQL Server's (and LINQ to Objects') ordering of nulls.
            return string.Join(", ", keys.Select(k => Expr(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")));
        }

        private static string Table(DbScanExpression scan)
        {
            var set = scan.Target;
            var table = Quote(string.IsNullOrEmpty(set.Table) ? set.Name : set.Table);
            return string.IsNullOrEmpty(set.Schema) ? table : Quote(set.Schema) + "." + table;
        }

        // ---------------------------------------------------------------- scalar expressions

        private string Expr(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Constant:
                    return Constant((DbConstantExpression)e);
                case DbExpressionKind.Null:
                    return "CAST(NULL AS " + NpgsqlTypeMap.StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Property:
                    return Property((DbPropertyExpression)e);
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.NotEquals: return Binary(e, " <> ");
                case DbExpressionKind.LessThan: return Binary(e, " < ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.GreaterThan: return Binary(e, " > ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Or: return Binary(e, " OR ");
                case DbExpressionKind.Plus: return Binary(e, " + ");
                case DbExpressionKind.Minus: return Binary(e, " - ");
                case DbExpressionKind.Multiply: return Binary(e, " * ");
                case DbExpressionKind.Divide: return Binary(e, " / ");
                case DbExpressionKind.Modulo: return Binary(e, " % ");
                case DbExpressionKind.UnaryMinus:
                    return "(-" + Expr(((DbArithmeticExpression)e).Arguments[0]) + ")";
                case DbExpressionKind.Not:
                    return "(NOT " + Expr(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + Expr(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Case:
                {
                    var c = (DbCaseExpression)e;
                    var sb = new StringBuilder("CASE");
                    for (var i = 0; i < c.When.Count; i++)
                        sb.Append(" WHEN ").Append(Expr(c.When[i])).Append(" THEN ").Append(Expr(c.Then[i]));
                    return sb.Append(" ELSE ").Append(Expr(c.Else)).Append(" END").ToString();
                }
                case DbExpressionKind.Cast:
                    return "CAST(" + Expr(((DbCastExpression)e).Argument) + " AS " + NpgsqlTypeMap.StoreTypeName(e.ResultType) + ")";
                case DbExpressionKind.Like:
                {
                    var like = (DbLikeExpression)e;
                    // Without an explicit escape, PostgreSQL would treat backslash as one; ESCAPE '' turns that off.
                    var escape = like.Escape is DbNullExpression ? "''" : Expr(like.Escape);
                    return "(" + Expr(like.Argument) + " LIKE " + Expr(like.Pattern) + " ESCAPE " + escape + ")";
                }
                case DbExpressionKind.In:
                {
                    var @in = (DbInExpression)e;
                    return @in.List.Count == 0 ? "FALSE" : "(" + Expr(@in.Item) + " IN (" + string.Join(", ", @in.List.Select(Expr)) + "))";
                }
                case DbExpressionKind.IsEmpty:
                    return "(NOT EXISTS (" + Relation(((DbIsEmptyExpression)e).Argument).ToSql() + "))";
                case DbExpressionKind.Element:
                {
                    var argument = ((DbElementExpression)e).Argument;
                    return "(" + ToSql(Relation(argument), argument) + ")";
                }
                case DbExpressionKind.Function:
                    return Function((DbFunctionExpression)e);
                default:
                    throw new NotSupportedException("Npgsql EF6 provider: expression '" + e.ExpressionKind + "' is not supported.");
            }
        }

        private string Binary(DbExpression e, string op)
        {
            var comparison = e as DbBinaryExpression;
            if (comparison != null) return "(" + Expr(comparison.Left) + op + Expr(comparison.Right) + ")";
            var arithmetic = (DbArithmeticExpression)e;
            return "(" + Expr(arithmetic.Arguments[0]) + op + Expr(arithmetic.Arguments[1]) + ")";
        }

        private string Property(DbPropertyExpression e)
        {
            var element = e.Instance as DbElementExpression;
            if (element != null)
            {
                var alias = NewAlias();
                return "(SELECT " + Column(alias, e.Property.Name) + " FROM (" + Relation(element.Argument).ToSql() + ") AS " + Quote(alias) + ")";
            }
            var row = Row(e.Instance) as string;
            if (row == null)
                throw new NotSupportedException("Npgsql EF6 provider: property '" + e.Property.Name + "' of a join row cannot be used as a value.");
            return Column(row, e.Property.Name);
        }

        /// <summary>What a row-valued expression (variable, or a member of a join row) refers to: an alias or a join scope.</summary>
        private object Row(DbExpression e)
        {
            object row;
            var variable = e as DbVariableReferenceExpression;
            if (variable != null && _vars.TryGetValue(variable.VariableName, out row)) return row;
            var property = e as DbPropertyExpression;
            var scope = property == null ? null : Row(property.Instance) as Dictionary<string, object>;
            if (scope != null && scope.TryGetValue(property.Property.Name, out row)) return row;
            throw new NotSupportedException("Npgsql EF6 provider: row reference '" + e.ExpressionKind + "' is not supported.");
        }

        private string Constant(DbConstantExpression e)
        {
            var value = NpgsqlTypeMap.NormalizeValue(e.Value);
            if (_parameterizeConstants)
            {
                var parameter = new NpgsqlParameter("p" + _command.Parameters.Count.ToString(CultureInfo.InvariantCulture), NpgsqlTypeMap.DbType(e.ResultType));
                parameter.Value = value ?? DBNull.Value;
                _command.Parameters.Add(parameter);
                return "@" + parameter.ParameterName;
            }
            var inv = CultureInfo.InvariantCulture;
            if (value is bool) return (bool)value ? "TRUE" : "FALSE";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            if (value is int) return "(" + ((int)value).ToString(inv) + ")";
            if (value is long) return "CAST(" + ((long)value).ToString(inv) + " AS int8)";
            if (value is short || value is byte || value is sbyte) return "CAST(" + Convert.ToString(value, inv) + " AS int2)";
            if (value is decimal) return "CAST(" + ((decimal)value).ToString(inv) + " AS numeric)";
            if (value is double) return "CAST('" + ((double)value).ToString("R", inv) + "' AS float8)";
            if (value is float) return "CAST('" + ((float)value).ToString("R", inv) + "' AS float4)";
            if (value is DateTime) return "TIMESTAMP '" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.ffffff", inv) + "'";
            if (value is Guid) return "CAST('" + ((Guid)value).ToString("D") + "' AS uuid)";
            if (value is TimeSpan)
            {
                var span = (TimeSpan)value;
                var d = span.Duration();
                var text = "CAST('" + d.Days.ToString(inv) + " days " + new TimeSpan(0, d.Hours, d.Minutes, d.Seconds).ToString("c", inv)
                           + "." + (d.Ticks % TimeSpan.TicksPerSecond / 10).ToString("000000", inv) + "' AS interval)";
                return span < TimeSpan.Zero ? "(-" + text + ")" : text;
            }
            if (value is byte[]) return "CAST('\\x" + string.Concat(((byte[])value).Select(b => b.ToString("x2", inv))) + "' AS bytea)";
            throw new NotSupportedException("Npgsql EF6 provider: constant of type " + (value == null ? "null" : value.GetType().Name) + " is not supported.");
        }

        private string Function(DbFunctionExpression f)
        {
            var name = f.Function.Name;
            if (f.Function.NamespaceName != "Edm")
                throw new NotSupportedException("Npgsql EF6 provider: function " + f.Function.NamespaceName + "." + name + " is not supported.");
            var a = f.Arguments.Select(Expr).ToList();
            switch (name)
            {
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                case "LTrim": return "ltrim(" + a[0] + ")";
                case "RTrim": return "rtrim(" + a[0] + ")";
                case "Length": return "char_length(" + a[0] + ")";
                case "Replace": return "replace(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Substring": return "substr(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")"; // Edm.IndexOf(target, searchIn)
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(strpos(" + a[0] + ", " + a[1] + ") = 1)";
                case "EndsWith": return "(right(" + a[0] + ", char_length(" + a[1] + ")) = " + a[1] + ")";
                case "Left": return "left(" + a[0] + ", " + a[1] + ")";
                case "Right": return "right(" + a[0] + ", " + a[1] + ")";
                case "Reverse": return "reverse(" + a[0] + ")"; // EF rewrites EndsWith(constant) with it
                case "Year": case "Month": case "Day": case "Hour": case "Minute":
                    return "CAST(date_part('" + name.ToLowerInvariant() + "', " + a[0] + ") AS int4)";
                case "Second": return "CAST(floor(date_part('second', " + a[0] + ")) AS int4)";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "TruncateTime": return "date_trunc('day', " + a[0] + ")";
                case "AddYears": return AddInterval(a, "1 year");
                case "AddMonths": return AddInterval(a, "1 month");
                case "AddDays": return AddInterval(a, "1 day");
                case "AddHours": return AddInterval(a, "1 hour");
                case "AddMinutes": return AddInterval(a, "1 minute");
                case "AddSeconds": return AddInterval(a, "1 second");
                // Canonical functions outside this list, for example Abs, Round, Floor and
                // Ceiling, throw here, while the package translates them.
                default: throw new NotSupportedException("Npgsql EF6 provider: canonical function Edm." + name + " is not supported.");
            }
        }

        private static string AddInterval(List<string> a, string unit)
        {
            return "(" + a[0] + " + " + a[1] + " * INTERVAL '" + unit + "')";
        }

        private static string Column(string alias, string name)
        {
            return alias.Length == 0 ? Quote(name) : Quote(alias) + "." + Quote(name);
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
