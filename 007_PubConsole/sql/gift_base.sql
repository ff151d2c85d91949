-- Base tables and functions the gift procedures and queries read (InitSQL_Gift, GifttDal) but no
-- script of their own creates (only the columns they use). Ranges are lists separated by '|',
-- e.g. '01|02|'. Batches separated by GO.
-- The store's old-style certificates that 礼券转换 (ConvetPubGiftCert) copies into t_pub_gift_certificate.
if not exists(select 1 from sysobjects where name='t_rm_gift_certificate' and type='U')
CREATE TABLE t_rm_gift_certificate (
    giftcert_no     varchar(20)    NOT NULL PRIMARY KEY,
    gift_money      numeric(18, 2) NULL,
    oper_id         varchar(6)     NULL,
    oper_date       datetime       NULL,
    status          char(1)        NULL,
    begin_date      datetime       NULL,
    end_date        datetime       NULL,
    send_branch     varchar(6)     NULL,
    flow_no         varchar(30)    NULL,
    pay_oper        varchar(6)     NULL,
    pay_date        datetime       NULL,
    pay_branch      varchar(6)     NULL,
    card_id         varchar(20)    NULL,
    vmplan_no       varchar(20)    NULL,
    sale_flow_no    varchar(30)    NULL,
    bag_no          varchar(20)    NULL,
    savelist_flowno varchar(20)    NULL,
    memo            varchar(255)   NULL,
    memo1           varchar(255)   NULL
);
GO
CREATE FUNCTION dbo.fn_sxstr_tab(@str varchar(8000))
RETURNS @t TABLE (rangeno varchar(100))
AS
BEGIN
    DECLARE @pos int
    SET @str = isnull(@str, '')
    WHILE len(@str) > 0
    BEGIN
        SET @pos = charindex('|', @str)
        IF @pos = 0
            SET @pos = len(@str) + 1
        IF @pos > 1
            INSERT INTO @t(rangeno) VALUES (substring(@str, 1, @pos - 1))
        SET @str = substring(@str, @pos + 1, 8000)
    END
    RETURN
END
GO
-- Names of the range: @flag 1 classes, 2 brands, 3 items; joined with ','.
CREATE FUNCTION dbo.fn_sxstr_cls(@str varchar(8000), @flag char(1))
RETURNS varchar(8000)
AS
BEGIN
    DECLARE @names varchar(8000)
    SET @names = ''
    IF @flag = '1'
        SELECT @names = @names + isnull(c.item_clsname, r.rangeno) + ',' FROM dbo.fn_sxstr_tab(@str) r LEFT JOIN t_bd_item_cls c ON c.item_clsno = r.rangeno
    ELSE IF @flag = '2'
        SELECT @names = @names + isnull(b.code_name, r.rangeno) + ',' FROM dbo.fn_sxstr_tab(@str) r LEFT JOIN t_bd_base_code b ON b.type_no = 'PP' AND b.code_id = r.rangeno
    ELSE
        SELECT @names = @names + isnull(i.item_name, r.rangeno) + ',' FROM dbo.fn_sxstr_tab(@str) r LEFT JOIN t_bd_item_info i ON i.item_no = r.rangeno
    IF len(@names) > 0
        SET @names = substring(@names, 1, len(@names) - 1)
    RETURN @names
END
GO
CREATE FUNCTION dbo.fn_sxstr_brand(@str varchar(8000), @flag char(1))
RETURNS varchar(8000)
AS
BEGIN
    RETURN dbo.fn_sxstr_cls(@str, '2')
END
GO
-- Display name of a coupon type's range by its type_flag (1 classes, 2 brands, 3 items, else all).
CREATE FUNCTION dbo.fn_get_giftrange(@range varchar(8000), @type_flag char(1))
RETURNS varchar(8000)
AS
BEGIN
    IF isnull(@range, '') = '' OR @type_flag NOT IN ('1', '2', '3')
        RETURN '全场'
    RETURN dbo.fn_sxstr_cls(@range, @type_flag)
END
GO
