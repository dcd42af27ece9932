-- System parameter rows the FIC code reads without a default of its own (FICParams inserts only a few codes itself):
-- ChartMaxRecords, the most rows a chart's data may hold (0 would refuse every chart's data).
if not exists (select 1 from SystemParams where ParamCode = 'ChartMaxRecords')
insert into SystemParams (IID, ParamType, ParamCode, ParamName, ParamValue, ParamMemo) values (newid(), 1, 'ChartMaxRecords', 'ChartMaxRecords', '10000', 'ChartMaxRecords')
GO
