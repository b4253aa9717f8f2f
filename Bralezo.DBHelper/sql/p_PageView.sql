-- Paging procedure called by SimpleDBH.SqlServer.GetDataTableByPageView.
-- @select is the caller's query with its row_number() column named rownumber, for example
--   select id,title,(row_number() over(order by id desc))as rownumber from news where ...
-- First result set: one row with pageCount and recordCount. Second: the rows of page @CurrentPage.
CREATE PROCEDURE p_PageView
    @select nvarchar(max),
    @CurrentPage int,
    @PageSize int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @recordCount int, @first int, @last int, @sql nvarchar(max);
    IF @CurrentPage < 1 SET @CurrentPage = 1;

    SET @sql = N'select @count = count(*) from (' + @select + N') as PageViewTable';
    EXEC sp_executesql @sql, N'@count int output', @count = @recordCount OUTPUT;
    SELECT (@recordCount + @PageSize - 1) / @PageSize AS pageCount, @recordCount AS recordCount;

    SET @first = (@CurrentPage - 1) * @PageSize + 1;
    SET @last = @CurrentPage * @PageSize;
    SET @sql = N'select * from (' + @select + N') as PageViewTable where rownumber between @first and @last order by rownumber';
    EXEC sp_executesql @sql, N'@first int, @last int', @first = @first, @last = @last;
END
GO
