-- The service's own tables, beside the ERP's: the lines that terminals scan, and the error log.
CREATE TABLE Nokta_Irsaliye_Terminal (
    LID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    IslemTip INT NOT NULL,
    EvrakNo VARCHAR(30) NULL,
    BarkodNo VARCHAR(30) NULL,
    Tarih INT NULL,
    Chk VARCHAR(50) NULL,
    MalKodu VARCHAR(30) NULL,
    SevkMiktar DECIMAL(18,4) NULL,
    SevkMiktar2 DECIMAL(18,4) NULL,
    Aciklama VARCHAR(100) NULL,
    Vasita VARCHAR(50) NULL,
    PartiNo VARCHAR(30) NULL,
    Transfered BIT NOT NULL DEFAULT 0,
    TerminalNo INT NOT NULL
);
GO
CREATE TABLE Nokta_Error_Log (
    Module_Name VARCHAR(50) NULL,
    Proc_Name VARCHAR(50) NULL,
    Err_Desc VARCHAR(4000) NULL
);
GO
