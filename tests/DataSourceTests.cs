/*
 * Runs ToDataSourceResult and its helpers over four in-memory rows and asserts the expected
 * filter, sort, page, group and aggregate results. Names keeps only the Name of each returned row,
 * so its expected arrays also pin the row order.
 */
using FennoRen.AspNetCore.Tools.DynamicGrid;

namespace DynamicGrid.Tests;

/// <summary>
/// Job 10: ToDataSourceResult on any IQueryable, and the filter, sort, group and aggregate rules
/// it rests on.
/// </summary>
public class DataSourceTests
{
    /// <summary>
    /// Two rows have a null Score and one has a null City; the isnull, grouping and aggregate cases
    /// below rely on these nulls.
    /// </summary>
    public record Row(string Name, string City, int Qty, double? Score);

    private static readonly Row[] Rows =
    [
        new("Ali", "Tehran", 5, 1.5),
        new("reza", "Shiraz", 10, null),
        new("Sara", "Tehran", 20, 3.5),
        new("Mina", null, 7, null)
    ];

    private static IEnumerable<string> Names(DataSourceRequest request)
        => Rows.AsQueryable().ToDataSourceResult(request).Data.Cast<Row>().Select(r => r.Name);

    [Fact]
    public void ToDataSourceResult_filters_counts_aggregates_sorts_and_pages()
    {
        // Qty >= 6 keeps the rows with 10, 20 and 7, so Total is 3; sorted descending they are 20,
        // 10, 7, and Skip 1 Take 1 leaves the Qty 10 row.
        var result = Rows.AsQueryable().ToDataSourceResult(new DataSourceRequest
        {
            Filter = new Filter { Field = "Qty", Operator = "gte", Value = "6" },
            Sort = [new Sort { Field = "Qty", Dir = "desc" }],
            Aggregate = [new Aggregator { Field = "Qty", Aggregate = "Sum" }],
            Skip = 1,
            Take = 1
        });

        Assert.Equal(3, result.Total);
        Assert.Equal(["reza"], result.Data.Cast<Row>().Select(r => r.Name));
        // The sum 37 = 10 + 20 + 7 covers every filtered row, not only the page, and its key comes
        // back lower-cased although the request said Sum.
        Assert.Equal(37d, ((Dictionary<string, Dictionary<string, object>>)result.Aggregates)["Qty"]["sum"]);
        Assert.Null(result.Groups);
    }

    [Fact]
    public void Filter_combines_children_by_logic_and_matches_text_case_insensitively()
    {
        var filter = new Filter
        {
            Filters =
            [
                new Filter
                {
                    // Name contains R matches two rows only because case is ignored, since both
                    // have a lower-case r; City isnull adds the row with no city, and Qty < 15
                    // then drops the Qty 20 row.
                    Logic = "OR",
                    Filters =
                    [
                        new Filter { Field = "Name", Operator = "contains", Value = "R" },
                        new Filter { Field = "City", Operator = "isnull" }
                    ]
                },
                new Filter { Field = "Qty", Operator = "lt", Value = "15" },
                new Filter { Field = "Qty) || (true", Operator = "eq", Value = 1 }
            ]
        };

        // The filter whose field is not a property name neither narrows nor widens the result, and
        // with no sort the rows keep their source order.
        Assert.Equal(["reza", "Mina"], Names(new DataSourceRequest { Filter = filter }));
    }

    [Fact]
    public void Filter_numbers_placeholders_in_order_and_converts_values_to_the_property_type()
    {
        var (expression, values) = new Filter
        {
            Filters =
            [
                new Filter { Field = "Qty", Operator = "neq", Value = "5" },
                new Filter { Field = "Qty", Operator = "endswith", Value = "0" },
                new Filter { Field = "Name", Operator = "isnotempty" },
                new Filter { Field = "Score", Operator = "unknown", Value = 1 }
            ]
        }.ToDynamicLinq(typeof(Row));

        // Only filters that carry a value get a placeholder: isnotempty takes none, while the
        // unknown operator becomes 1=1 but still adds its value. endswith compares the int column
        // as text, so its value stays the string 0, while the 5 for neq becomes an int and the 1
        // for Score becomes a double.
        Assert.Equal("(Qty != @0) AND ((\"\" + Qty).ToLower().EndsWith(@1)) AND (Name != \"\") AND (1=1)", expression);
        Assert.Equal([5, "0", 1d], values);
    }

    [Fact]
    public void Sort_orders_by_each_valid_entry_in_turn_and_drops_invalid_ones()
    {
        var request = new DataSourceRequest
        {
            Sort =
            [
                new Sort { Field = "City", Dir = "DESC" },
                new Sort { Field = "Qty desc, Name" },
                new Sort { Field = "Qty", Dir = null }
            ]
        };

        // City DESC (direction case ignored) gives Tehran, Shiraz, then the null city. The
        // comma-list field is dropped, and Qty with no direction sorts ascending inside Tehran, 5
        // before 20.
        Assert.Equal(["Ali", "Sara", "reza", "Mina"], Names(request));
    }

    [Fact]
    public void Grouping_is_never_paged_and_orders_groups_by_their_direction()
    {
        var result = Rows.AsQueryable().ToDataSourceResult(new DataSourceRequest
        {
            Take = 1,
            Group =
            [
                new Group { Field = "City", Dir = "desc", Aggregates = [new Aggregator { Field = "Qty", Aggregate = "max" }] }
            ]
        });

        var groups = result.Groups.Cast<GroupResult>().ToList();
        // With a group, Data is null and Take is ignored, so all three cities come back, the null
        // city last under desc.
        Assert.Null(result.Data);
        Assert.Equal(["Tehran", "Shiraz", null], groups.Select(g => g.Value));
        Assert.Equal(2, groups[0].Count);
        Assert.Equal(20d, ((Dictionary<string, Dictionary<string, object>>)groups[0].Aggregates)["Qty"]["max"]);
    }

    [Fact]
    public void GroupByMany_nests_one_level_per_grouping()
    {
        var groups = Rows.GroupByMany([new Group { Field = "City" }, new Group { Field = "Name" }]).ToList();

        // With no Dir the groups are ascending with null first; each level but the last holds
        // GroupResult items, and the last holds the rows themselves.
        Assert.Equal([null, "Shiraz", "Tehran"], groups.Select(g => g.Value));
        var tehran = groups[2];
        Assert.True(tehran.HasSubgroups);
        var names = tehran.Items.Cast<GroupResult>().ToList();
        Assert.Equal(["Ali", "Sara"], names.Select(g => g.Value));
        Assert.False(names[0].HasSubgroups);
        Assert.Equal([Rows[0]], names[0].Items.Cast<Row>());
        Assert.Empty(Rows.GroupByMany([]));
    }

    [Fact]
    public void ComputeAggregates_skips_nulls_and_leaves_out_what_it_cannot_compute()
    {
        var result = QueryableExtensions.ComputeAggregates(Rows,
        [
            new Aggregator { Field = "Score", Aggregate = "average" },
            new Aggregator { Field = "Score", Aggregate = " COUNT " },
            new Aggregator { Field = "Missing", Aggregate = "sum" },
            new Aggregator { Field = "Qty", Aggregate = "median" }
        ]);

        // median and the Missing field yield nothing, so only Score gets a key. The average 2.5 =
        // (1.5 + 3.5) / 2 skips both nulls, while the trimmed, lower-cased count is 4, one per
        // row.
        Assert.Equal(["Score"], result.Keys);
        Assert.Equal(2.5, result["Score"]["average"]);
        Assert.Equal(4, result["Score"]["count"]);

        Row[] none = [];
        var average = new Aggregator { Field = "Score", Aggregate = "average" };
        // On no rows, average gives 0 but min gives nothing, and a result with no entries is null,
        // as it is for a null aggregator list.
        Assert.Equal(0d, QueryableExtensions.ComputeAggregates(none, [average])["Score"]["average"]);
        Assert.Null(QueryableExtensions.ComputeAggregates(none, [new Aggregator { Field = "Score", Aggregate = "min" }]));
        Assert.Null(QueryableExtensions.ComputeAggregates(Rows, null));
    }
}
