-- Back office tables and procedure that ProLibrary.MainLib reads and writes (batches separated by GO).
CREATE TABLE t_sys_system (
    sys_var_id    varchar(50)  NOT NULL PRIMARY KEY,
    sys_var_name  varchar(100) NULL,
    sys_var_value varchar(255) NULL,
    sys_var_desc  varchar(255) NULL,
    memo          varchar(500) NULL,
    vch_file      varchar(max) NULL
);

-- Shop QR images: qrcode_type 0 shop, 1 member binding, 2 member recharge, 3 WeChat merchant code.
CREATE TABLE t_wxd_qrcode_image (
    qrcode_type     char(1)        NOT NULL PRIMARY KEY,
    qrcode_image    varbinary(max) NULL,
    is_qrcode_print char(1)        NULL,
    oper_date       datetime       NULL
);

-- Stock counts and their backup rows.
CREATE TABLE t_im_check_init (
    sheet_no     varchar(20) NOT NULL PRIMARY KEY,
    oper_date    datetime    NOT NULL,
    approve_flag char(1)     NOT NULL
);

CREATE TABLE t_im_check_bak (
    sheet_no varchar(20)    NOT NULL,
    item_no  varchar(20)    NOT NULL,
    qty      decimal(16, 4) NULL
);

CREATE TABLE t_im_check_bak2 (
    sheet_no varchar(20)    NOT NULL,
    item_no  varchar(20)    NOT NULL,
    qty      decimal(16, 4) NULL
);
GO
CREATE PROCEDURE pr_save_wxd_qrcode_image
    @image           varbinary(max),
    @is_qrcode_print char(1),
    @qrcode_type     char(1)
AS
BEGIN
    IF EXISTS (SELECT 1 FROM t_wxd_qrcode_image WHERE qrcode_type = @qrcode_type)
        UPDATE t_wxd_qrcode_image SET qrcode_image = @image, is_qrcode_print = @is_qrcode_print, oper_date = GETDATE()
        WHERE qrcode_type = @qrcode_type
    ELSE
        INSERT INTO t_wxd_qrcode_image (qrcode_type, qrcode_image, is_qrcode_print, oper_date)
        VALUES (@qrcode_type, @image, @is_qrcode_print, GETDATE())
END
GO
