-- Services.DAL database (SQL Server; batches separated by GO)

-- dispatch orders (派车单)
CREATE TABLE dbo.TB_TransTruckInfo (
    PC_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    PC_DATE DATETIME NULL,
    PC_LONG_SHORT VARCHAR(10) NULL,
    PC_OPT_TYPE VARCHAR(10) NULL,
    PC_TRUCK_TYPE NVARCHAR(50) NULL,
    PC_TYPE NVARCHAR(50) NULL,
    PC_HIGH_TYPE NVARCHAR(50) NULL,
    PC_STATUS VARCHAR(2) NULL,
    PC_BussinType NVARCHAR(20) NULL,
    PC_Next_NO VARCHAR(30) NULL,
    PC_Pick_NO VARCHAR(30) NULL,
    PC_BeginName NVARCHAR(50) NULL,
    PC_TransName NVARCHAR(50) NULL,
    PC_EndName NVARCHAR(50) NULL,
    PC_IN_STOCK NVARCHAR(50) NULL,
    PC_OUT_STOCK NVARCHAR(50) NULL,
    PC_Trans_STOCK NVARCHAR(50) NULL,
    PC_INOUT_CARGO_NO VARCHAR(50) NULL,
    PC_RETURN_AddGood VARCHAR(10) NULL,
    PC_PickDeli_CarNoFlag VARCHAR(10) NULL,
    PC_OneTruckFlag VARCHAR(10) NULL,
    PC_PickCont_Flag VARCHAR(10) NULL,
    PC_PickContDesc NVARCHAR(500) NULL,
    PC_OPT_Info NVARCHAR(500) NULL,
    PC_PickAddrInfo NVARCHAR(500) NULL,
    PC_Pick_Person NVARCHAR(50) NULL,
    PC_Pick_Tel NVARCHAR(50) NULL,
    PC_DeliAddrInfo NVARCHAR(500) NULL,
    PC_Deli_Person NVARCHAR(50) NULL,
    PC_Deli_Tel NVARCHAR(50) NULL,
    PC_Plan_StartDateTime DATETIME NULL,
    PC_Plan_ArriveDateTime DATETIME NULL,
    PC_StartDateTime DATETIME NULL,
    PC_TransArriveDateTime DATETIME NULL,
    PC_ArriveDateTime DATETIME NULL,
    PC_PLAN_CarType NVARCHAR(30) NULL,
    PC_CARTYPE NVARCHAR(30) NULL,
    PC_Pay_CarType NVARCHAR(30) NULL,
    PC_CAR_SYS_CODE VARCHAR(10) NULL,
    PC_CAR_NO NVARCHAR(20) NULL,
    PC_ContNo VARCHAR(30) NULL,
    PC_SJ_NAME NVARCHAR(30) NULL,
    PC_SJ_PHONE NVARCHAR(30) NULL,
    PC_VENCODE VARCHAR(20) NULL,
    PC_VENNAME NVARCHAR(100) NULL,
    PC_QuoteCode VARCHAR(30) NULL,
    PC_PriceType NVARCHAR(20) NULL,
    PC_AMT DECIMAL(18,2) NULL,
    PC_AMT_CCY VARCHAR(10) NULL,
    PC_AMT_RATE DECIMAL(18,6) NULL,
    PC_AMT_RMB DECIMAL(18,2) NULL,
    PC_Addi_Amt DECIMAL(18,2) NULL,
    PC_Addi_Reason NVARCHAR(200) NULL,
    PC_Unusual_Amt DECIMAL(18,2) NULL,
    PC_Unusual_Reason NVARCHAR(200) NULL,
    PC_Oth_Amt DECIMAL(18,2) NULL,
    PC_Oth_Reason NVARCHAR(200) NULL,
    PC_TOTAL_AMT_RMB DECIMAL(18,2) NULL,
    PC_DriverLoan VARCHAR(10) NULL,
    PC_DriverLoan_Amt DECIMAL(18,2) NULL,
    PC_DriverLoan_Reason NVARCHAR(200) NULL,
    PC_OilCardFee DECIMAL(18,2) NULL,
    PC_TruckOperator NVARCHAR(30) NULL,
    PC_OperatDate DATETIME NULL,
    PC_OperatTeam NVARCHAR(30) NULL,
    PC_OPT_CODE VARCHAR(20) NULL,
    PC_RMK NVARCHAR(500) NULL,
    AP_SIGN_STATUS VARCHAR(1) NULL,
    AP_SIGN_NAME NVARCHAR(30) NULL,
    AP_SIGN_DATE DATETIME NULL,
    AP_STATUS VARCHAR(1) NULL,
    AP_NO VARCHAR(20) NULL,
    AP_PERIOD VARCHAR(10) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TransTruckDet (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NOT NULL,
    TC_NO VARCHAR(30) NULL,
    PC_WB_NO VARCHAR(30) NULL,
    PC_IN_STOCK NVARCHAR(50) NULL,
    PC_ShipperName NVARCHAR(100) NULL,
    PC_ConsigneeName NVARCHAR(100) NULL,
    PC_BeginCity_Name NVARCHAR(50) NULL,
    PC_DestCity_Name NVARCHAR(50) NULL,
    PC_InvoiceNumber NVARCHAR(200) NULL,
    PC_GoodsName NVARCHAR(200) NULL,
    PC_PCS INT NULL,
    PC_PLT INT NULL,
    PC_CTN INT NULL,
    PC_QTY DECIMAL(18,3) NULL,
    PC_QTY_UNIT NVARCHAR(10) NULL,
    PC_VOL DECIMAL(18,3) NULL,
    PC_VOL_WT DECIMAL(18,3) NULL,
    PC_WT DECIMAL(18,3) NULL,
    PC_NT DECIMAL(18,3) NULL,
    PC_CHG_WT DECIMAL(18,3) NULL,
    PC_Value DECIMAL(18,2) NULL,
    PC_CCY_Code VARCHAR(10) NULL,
    BK_STATUS VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.TB_TransTruck_Cost (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NOT NULL,
    COST_CODE VARCHAR(20) NULL,
    COST_Name NVARCHAR(20) NULL,
    COST_Type VARCHAR(2) NULL,
    COST_AMT DECIMAL(18,2) NULL,
    COST_CCY VARCHAR(10) NULL,
    COST_Rate DECIMAL(18,6) NULL,
    COST_AMT_RMB DECIMAL(18,2) NULL,
    COST_RMK NVARCHAR(200) NULL,
    COST_OPT_CODE VARCHAR(20) NULL,
    BK_STATUS VARCHAR(1) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TruckForPlt (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NOT NULL,
    BK_CARGO_ID VARCHAR(50) NULL,
    BK_WB_NO VARCHAR(30) NULL,
    BK_OUTSTOCK_CODE NVARCHAR(50) NULL,
    BK_INSTOCK_CODE NVARCHAR(50) NULL,
    BK_PACKFLAG VARCHAR(1) NULL,
    BK_New_CARGO_ID VARCHAR(50) NULL,
    BK_ACTION VARCHAR(1) NULL
)
GO

-- truck bookings (订车)
CREATE TABLE dbo.TB_CustPlan_TruckInfo (
    TC_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    TC_Date DATETIME NULL,
    TC_Long_Short VARCHAR(10) NULL,
    TC_OPT_TYPE VARCHAR(10) NULL,
    TC_TRUCK_TYPE NVARCHAR(50) NULL,
    TC_TYPE NVARCHAR(50) NULL,
    TC_HIGH_TYPE NVARCHAR(50) NULL,
    TC_STATUS VARCHAR(1) NULL,
    TC_BussinType NVARCHAR(20) NULL,
    TC_Next_NO VARCHAR(30) NULL,
    TC_BeginName NVARCHAR(50) NULL,
    TC_TransName NVARCHAR(50) NULL,
    TC_EndName NVARCHAR(50) NULL,
    TC_IN_STOCK NVARCHAR(50) NULL,
    TC_OUT_STOCK NVARCHAR(50) NULL,
    TC_Trans_STOCK NVARCHAR(50) NULL,
    TC_INOUT_CARGO_NO VARCHAR(50) NULL,
    TC_RETURN_AddGood VARCHAR(10) NULL,
    TC_PickDeli_CarNoFlag VARCHAR(10) NULL,
    TC_OneTruckFlag VARCHAR(10) NULL,
    TC_PickCont_Flag VARCHAR(10) NULL,
    TC_PickContDesc NVARCHAR(500) NULL,
    TC_OPT_Info NVARCHAR(500) NULL,
    TC_PickAddrInfo NVARCHAR(500) NULL,
    TC_Pick_Person NVARCHAR(50) NULL,
    TC_Pick_Tel NVARCHAR(50) NULL,
    TC_DeliAddrInfo NVARCHAR(500) NULL,
    TC_Deli_Person NVARCHAR(50) NULL,
    TC_Deli_Tel NVARCHAR(50) NULL,
    TC_Plan_StartDateTime DATETIME NULL,
    TC_Plan_ArriveDateTime DATETIME NULL,
    TC_PLAN_CARTYPE NVARCHAR(30) NULL,
    TC_OPT_CODE VARCHAR(20) NULL,
    TC_PC_NO VARCHAR(30) NULL,
    TC_PC_CAR_NO NVARCHAR(20) NULL,
    TC_PC_CAR_TYPE NVARCHAR(30) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_CustPlan_TruckDetail (
    TC_NO VARCHAR(30) NOT NULL,
    TC_WB_NO VARCHAR(30) NOT NULL,
    TC_WB_BusinessType NVARCHAR(20) NULL,
    TC_WB_OptSel NVARCHAR(50) NULL,
    TC_WB_BeginDate DATETIME NULL,
    TC_WB_EndDate DATETIME NULL,
    TC_ShipperName NVARCHAR(100) NULL,
    TC_ConsigneeName NVARCHAR(100) NULL,
    TC_BeginCity_Name NVARCHAR(50) NULL,
    TC_DestCity_Name NVARCHAR(50) NULL,
    TC_InvoiceNumber NVARCHAR(200) NULL,
    TC_GoodsName NVARCHAR(200) NULL,
    TC_WB_KRNO VARCHAR(50) NULL,
    TC_IN_STOCK NVARCHAR(50) NULL,
    TC_OUT_STOCK NVARCHAR(50) NULL,
    TC_PCS INT NULL,
    TC_PLT INT NULL,
    TC_CTN INT NULL,
    TC_QTY DECIMAL(18,3) NULL,
    TC_QTY_UNIT NVARCHAR(10) NULL,
    TC_VOL DECIMAL(18,3) NULL,
    TC_VOL_WT DECIMAL(18,3) NULL,
    TC_WT DECIMAL(18,3) NULL,
    TC_NT DECIMAL(18,3) NULL,
    TC_CHG_WT DECIMAL(18,3) NULL,
    TC_Value DECIMAL(18,2) NULL,
    TC_CCY_Code VARCHAR(10) NULL,
    TC_Bal_PCS INT NULL,
    TC_Bal_PLT INT NULL,
    TC_Bal_CTN INT NULL,
    TC_Bal_QTY DECIMAL(18,3) NULL,
    TC_Bal_VOL DECIMAL(18,3) NULL,
    TC_Bal_VOL_WT DECIMAL(18,3) NULL,
    TC_Bal_WT DECIMAL(18,3) NULL,
    TC_Bal_NT DECIMAL(18,3) NULL,
    TC_Bal_CHG_WT DECIMAL(18,3) NULL,
    TC_Bal_Value DECIMAL(18,2) NULL,
    PC_STATUS VARCHAR(1) NULL,
    TC_CD_NO VARCHAR(30) NULL,
    TC_BK_NO VARCHAR(30) NULL,
    TC_BK_Status VARCHAR(10) NULL,
    TC_Cust_Rmk NVARCHAR(500) NULL,
    TC_Old_WB_NO VARCHAR(30) NULL,
    PRIMARY KEY (TC_NO, TC_WB_NO)
)
GO
CREATE TABLE dbo.TB_TruckDeliForPlt (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TC_NO VARCHAR(30) NOT NULL,
    BK_WB_NO VARCHAR(30) NULL,
    BK_CARGO_ID VARCHAR(50) NULL,
    BK_INSTOCK_CODE NVARCHAR(50) NULL,
    BK_PACKFLAG VARCHAR(1) NULL,
    BK_New_CARGO_ID VARCHAR(50) NULL,
    BK_ACTION VARCHAR(1) NULL
)
GO

-- waybills and labels (运单)
CREATE TABLE dbo.TB_CustBookingInfo (
    BK_WB_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    BK_BillCustCode VARCHAR(20) NULL,
    BK_BeginCity_Name NVARCHAR(50) NULL,
    BK_EndCity_Name NVARCHAR(50) NULL,
    BK_INSTOCK_CODE NVARCHAR(50) NULL,
    BK_Pick_Flag VARCHAR(1) NULL,
    BK_Deli_Flag VARCHAR(1) NULL,
    BK_ToT_CHG_WT DECIMAL(18,3) NULL,
    BK_RPT_TOTAL_VOL DECIMAL(18,3) NULL,
    BK_RPT_TOTAL_VOL_WT DECIMAL(18,3) NULL,
    BK_RPT_SPECList NVARCHAR(MAX) NULL
)
GO
CREATE TABLE dbo.TB_LabelList (
    BK_CARGO_ID VARCHAR(50) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NULL,
    BK_Label_Status VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.TB_CustBookingDetail (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_LINENO INT NOT NULL,
    BK_OLD_NO VARCHAR(50) NULL,
    BK_ITM_NO VARCHAR(50) NULL,
    BK_ITM_NAME NVARCHAR(200) NULL,
    BK_PO_NO VARCHAR(50) NULL,
    BK_INV_NO VARCHAR(50) NULL,
    BK_ITM_QTY DECIMAL(18,3) NULL,
    BK_ITM_QTY_UNIT NVARCHAR(10) NULL,
    BK_ITM_PRICE DECIMAL(18,4) NULL,
    BK_ITM_AMT DECIMAL(18,2) NULL,
    BK_ITM_CcyCode VARCHAR(10) NULL,
    BK_ITM_PLT INT NULL,
    BK_ITM_CTN INT NULL,
    BK_ITM_WT DECIMAL(18,3) NULL,
    BK_ITM_NT DECIMAL(18,3) NULL,
    BK_ITM_VOL DECIMAL(18,3) NULL,
    BK_RPT_WT DECIMAL(18,3) NULL,
    BK_RPT_VOL DECIMAL(18,3) NULL,
    BK_RPT_CTN INT NULL,
    BK_RPT_PCS INT NULL,
    BK_RPT_PLT INT NULL
)
GO
CREATE TABLE dbo.TB_CustBookingPacking (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_Line INT NOT NULL,
    BK_PK_TYPE NVARCHAR(20) NULL,
    BK_PLT_NO VARCHAR(50) NULL,
    BK_PK_LH DECIMAL(18,3) NULL,
    BK_PK_WH DECIMAL(18,3) NULL,
    BK_PK_HH DECIMAL(18,3) NULL,
    BK_PK_QTY INT NULL,
    BK_PK_VOL DECIMAL(18,3) NULL
)
GO
CREATE TABLE dbo.TB_CustBookingSignStatus (
    BK_WB_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    AR_OPT_STATUS VARCHAR(1) NULL,
    AR_OPT_NAME NVARCHAR(30) NULL,
    AR_OPT_DATE DATETIME NULL,
    System_LockStatus VARCHAR(1) NULL,
    System_LockDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_InStockLabelList (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_CARGO_ID VARCHAR(50) NULL,
    BK_IN_SCAN VARCHAR(1) NULL,
    BK_SCAN_INTIME DATETIME NULL
)
GO

-- supplier invitations and quotes (邀請供應商)
CREATE TABLE dbo.TB_InvitTruckInfo (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NULL,
    PC_STATUS VARCHAR(2) NULL,
    PC_ConfirmedID INT NULL
)
GO
CREATE TABLE dbo.TB_InvitTruck_Quote (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    InvitID INT NULL,
    Qstatus VARCHAR(1) NULL
)
GO

-- vehicles and carriers
CREATE TABLE dbo.T_TransVehicle_Info (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    HongKong_Mark NVARCHAR(20) NULL,
    GpsCarNO NVARCHAR(20) NULL,
    Company_Code VARCHAR(20) NULL,
    Company_Name NVARCHAR(100) NULL,
    Vehicle_Type NVARCHAR(30) NULL,
    Vehicle_Kind NVARCHAR(20) NULL,
    vehicle_LineOrShort NVARCHAR(10) NULL,
    Vehicle_Manage_Type NVARCHAR(20) NULL,
    Driver_Name NVARCHAR(30) NULL,
    Driver_Phone VARCHAR(30) NULL,
    Veh_Owner_Name NVARCHAR(50) NULL,
    TiChengFee DECIMAL(18,2) NULL,
    SystemState VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.T_TransCompany_Info (
    Company_Code VARCHAR(20) NOT NULL PRIMARY KEY,
    Company_Name NVARCHAR(100) NULL,
    company_kind NVARCHAR(10) NULL
)
GO

-- payables and bills (对账单)
CREATE TABLE dbo.T_AttemBlanceBill (
    Bill_Code VARCHAR(20) NOT NULL PRIMARY KEY,
    Bill_Year VARCHAR(4) NULL,
    Bill_Month VARCHAR(2) NULL,
    Bill_Type NVARCHAR(20) NULL,
    Bill_BalanceCust NVARCHAR(100) NULL,
    Bill_BalanceCustCode VARCHAR(20) NULL,
    FirstCarNumber NVARCHAR(20) NULL,
    SecondCarNumber NVARCHAR(20) NULL,
    TranOwner NVARCHAR(50) NULL,
    OtherDeductedFee DECIMAL(18,2) NULL,
    RecMoneyRemark NVARCHAR(200) NULL,
    WayB_Audit VARCHAR(1) NULL,
    WayB_AuditingMan NVARCHAR(30) NULL,
    WayB_AuditingDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TruckManageFee (
    COST_CODE VARCHAR(20) NOT NULL,
    COST_YYMM VARCHAR(7) NOT NULL,
    Car_Name NVARCHAR(20) NOT NULL,
    COST_Name NVARCHAR(20) NULL,
    COST_AMT DECIMAL(18,2) NULL,
    COST_CCY VARCHAR(10) NULL,
    Bill_Code VARCHAR(20) NULL,
    PRIMARY KEY (COST_CODE, COST_YYMM, Car_Name)
)
GO
CREATE TABLE dbo.T_Balance_PayableInfoOfTrans (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BillNo VARCHAR(20) NOT NULL,
    PayDate DATETIME NULL,
    CurrencyType VARCHAR(10) NOT NULL,
    PayMoney DECIMAL(18,2) NULL,
    PayedMoney DECIMAL(18,2) NULL,
    RequestMoney DECIMAL(18,2) NULL
)
GO
CREATE TABLE dbo.T_OperateCost_DP (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PC_NO VARCHAR(30) NULL,
    COST_CODE VARCHAR(20) NULL,
    COST_Name NVARCHAR(20) NULL,
    COST_AMT DECIMAL(18,2) NULL,
    COST_CCY VARCHAR(10) NULL,
    COST_RMK NVARCHAR(200) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_LoansAudit (
    PC_NO VARCHAR(30) NOT NULL PRIMARY KEY,
    Auditor NVARCHAR(30) NULL,
    AuditDate DATETIME NULL
)
GO

-- sales prices (询价)
CREATE TABLE dbo.TB_SalesPriceRecItem (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL,
    RP_Rec_Code VARCHAR(10) NULL
)
GO
CREATE TABLE dbo.TB_SalesPriceRoute (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL
)
GO
CREATE TABLE dbo.TB_SalesPriceForCarInfo (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL
)
GO
CREATE TABLE dbo.TB_SalesPriceRouteTime (
    RP_RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RP_NO VARCHAR(30) NULL
)
GO

-- numbering (单号)
CREATE TABLE dbo.TB_SysInNum (
    NUM_TYPE VARCHAR(30) NOT NULL PRIMARY KEY,
    NUM_DESC NVARCHAR(50) NULL,
    NUM_START VARCHAR(10) NULL,
    NUM_DATE VARCHAR(10) NULL,
    NUM_MD_DATE DATETIME NULL
)
GO

-- master data
CREATE TABLE dbo.TB_BaseAddressInfo (
    Addr_Code VARCHAR(10) NOT NULL PRIMARY KEY,
    Addr_Name NVARCHAR(50) NULL,
    Addr_CodeName NVARCHAR(60) NULL,
    AdminCode VARCHAR(10) NULL,
    STK_Code VARCHAR(10) NULL,
    BussinArea NVARCHAR(20) NULL,
    City_CodeName NVARCHAR(60) NULL
)
GO
CREATE TABLE dbo.TB_BaseWareHouseInfo (
    STK_CODE VARCHAR(10) NOT NULL PRIMARY KEY,
    STK_DESC NVARCHAR(50) NULL
)
GO
CREATE TABLE dbo.TB_BaseCostItemInfo (
    CostCode VARCHAR(20) NOT NULL PRIMARY KEY,
    CostName NVARCHAR(20) NULL,
    CostTypeName NVARCHAR(50) NULL,
    CostType VARCHAR(10) NULL,
    CostActType VARCHAR(10) NULL,
    CostCcyCode VARCHAR(10) NULL,
    CostClass VARCHAR(10) NULL,
    BK_STATUS VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.T_baseAttem_Area (
    Area_Code VARCHAR(10) NOT NULL PRIMARY KEY,
    Area_Name NVARCHAR(50) NULL,
    Area_ParentCode VARCHAR(10) NULL,
    Area_Level VARCHAR(1) NULL
)
GO
CREATE TABLE dbo.T_baseBalanceExchange_Rate (
    Rate_Date VARCHAR(7) NOT NULL,
    Balance_Currency NVARCHAR(10) NOT NULL,
    Contract_Currency NVARCHAR(10) NOT NULL,
    Exchange_Rate DECIMAL(18,6) NULL,
    PRIMARY KEY (Rate_Date, Balance_Currency, Contract_Currency)
)
GO
CREATE TABLE dbo.T_custExisting (
    Cust_Code VARCHAR(20) NOT NULL PRIMARY KEY,
    Cust_Name NVARCHAR(100) NULL
)
GO

-- own fleet and GPS
CREATE TABLE dbo.TB_transVehicleOil (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    AddOil_Date DATETIME NULL,
    Oil_Num DECIMAL(18,3) NULL,
    Oil_Money DECIMAL(18,2) NULL,
    Oil_CurrencyType VARCHAR(10) NULL,
    Oil_Rmk NVARCHAR(200) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_transVehicleRepair (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    Repair_Date DATETIME NULL,
    Repair_Item NVARCHAR(200) NULL,
    Repair_Money DECIMAL(18,2) NULL,
    Repair_CurrencyType VARCHAR(10) NULL,
    Repair_Rmk NVARCHAR(200) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_TransVehicleInsurance (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Landmass_Mark NVARCHAR(20) NULL,
    Vehicle_Part NVARCHAR(20) NULL,
    Insurance_Type NVARCHAR(30) NULL,
    InsuranceStartDate DATETIME NULL,
    InsuranceEndDate DATETIME NULL,
    Insurance_Money DECIMAL(18,2) NULL,
    Insurance_Rmk NVARCHAR(200) NULL,
    Audit_Status VARCHAR(1) NULL,
    Auditor NVARCHAR(30) NULL,
    AuditDate DATETIME NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_OilInfo (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Car_No NVARCHAR(20) NULL,
    Oil_QTY DECIMAL(18,3) NULL,
    Oil_AMT DECIMAL(18,2) NULL,
    Oil_Date DATETIME NULL
)
GO
CREATE TABLE dbo.T_VehicleGPSRecorder (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Vehicle NVARCHAR(20) NULL,
    GPSTime DATETIME NULL,
    Speed INT NULL,
    Lat DECIMAL(18,6) NULL,
    Lon DECIMAL(18,6) NULL,
    PlaceName NVARCHAR(200) NULL,
    RoadName NVARCHAR(200) NULL,
    VisitTms INT NULL,
    VisitDateTime DATETIME NULL
)
GO
CREATE TABLE dbo.TB_GpsRecorderForQunZhi (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VehicleNo NVARCHAR(20) NULL,
    BeginDate DATETIME NULL,
    EndDate DATETIME NULL,
    Rstate VARCHAR(1) NULL,
    Modifier NVARCHAR(30) NULL,
    ModifyDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_GpsRecorderQunZhiBindings (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ParentID INT NOT NULL,
    VehicleNo NVARCHAR(20) NULL
)
GO

-- attachments
CREATE TABLE dbo.TB_AttachFileInfo (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    F_Class NVARCHAR(20) NULL,
    F_Key NVARCHAR(50) NULL,
    F_Key2 NVARCHAR(50) NULL,
    F_Name NVARCHAR(200) NULL,
    F_Type NVARCHAR(20) NULL,
    F_Path NVARCHAR(500) NULL,
    F_FileList NVARCHAR(MAX) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO
CREATE TABLE dbo.TB_CustOrderMessage (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_No NVARCHAR(50) NULL,
    BK_InOut_Type NVARCHAR(50) NULL,
    BK_Act_Type VARCHAR(10) NULL,
    BK_FileList NVARCHAR(500) NULL,
    Recorder NVARCHAR(30) NULL,
    RecordDate DATETIME NULL
)
GO

-- receivables (应收)
CREATE TABLE dbo.TB_AR_Info (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_WB_NO VARCHAR(30) NOT NULL,
    BK_CHG_WB_NO VARCHAR(30) NULL,
    BK_CHG_WB_NO_S INT NULL
)
GO
CREATE TABLE dbo.TB_BillReceiptForDetailAll (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BK_NO VARCHAR(30) NOT NULL,
    BK_Rec_Code VARCHAR(20) NULL,
    BK_Rec_Name NVARCHAR(50) NULL,
    BK_CcyCode VARCHAR(10) NULL,
    BK_TaxRate DECIMAL(18,6) NULL,
    BK_Amt DECIMAL(18,2) NULL
)
GO
CREATE TABLE dbo.T_Balance_ReceivableInfo (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BillNo VARCHAR(20) NULL,
    TermOfPayment DATETIME NULL,
    CurrencyType VARCHAR(10) NOT NULL,
    AmountReceivable DECIMAL(18,2) NULL,
    ReceivedMoney DECIMAL(18,2) NULL
)
GO

-- views
CREATE VIEW dbo.V_TB_CustPlan_TruckInfo_AndDtl
AS
SELECT  d.*, m.TC_Date, m.TC_Long_Short, m.TC_OPT_TYPE, m.TC_TRUCK_TYPE, m.TC_TYPE, m.TC_HIGH_TYPE, m.TC_STATUS,
        m.TC_BussinType, m.TC_Next_NO, m.TC_BeginName, m.TC_TransName, m.TC_EndName, m.TC_Trans_STOCK,
        m.TC_INOUT_CARGO_NO, m.TC_RETURN_AddGood, m.TC_PickDeli_CarNoFlag, m.TC_OneTruckFlag, m.TC_PickCont_Flag,
        m.TC_PickContDesc, m.TC_OPT_Info, m.TC_PickAddrInfo, m.TC_Pick_Person, m.TC_Pick_Tel, m.TC_DeliAddrInfo,
        m.TC_Deli_Person, m.TC_Deli_Tel, m.TC_Plan_StartDateTime, m.TC_Plan_ArriveDateTime, m.TC_PLAN_CARTYPE,
        m.TC_OPT_CODE, m.TC_PC_NO, m.TC_PC_CAR_NO, m.TC_PC_CAR_TYPE, m.Recorder, m.RecordDate, m.Modifier, m.ModifyDate
FROM    dbo.TB_CustPlan_TruckInfo m
        INNER JOIN dbo.TB_CustPlan_TruckDetail d ON d.TC_NO = m.TC_NO
GO
CREATE VIEW dbo.V_TransTruckInfo_PayForFee
AS
SELECT  t.*, v.Vehicle_Manage_Type, v.TiChengFee, v.Veh_Owner_Name, t.PC_CAR_NO AS CarFirst, v.HongKong_Mark AS CarSecond
FROM    dbo.TB_TransTruckInfo t
        LEFT JOIN dbo.T_TransVehicle_Info v ON v.Landmass_Mark = t.PC_CAR_NO
GO
CREATE VIEW dbo.V_TransTruckInfo_Visited
AS
SELECT  t.*
FROM    dbo.TB_TransTruckInfo t
WHERE   t.PC_NO IN (SELECT i.PC_NO FROM dbo.TB_InvitTruckInfo i)
GO
CREATE VIEW dbo.V_TransTruckDet_RPT
AS
SELECT  d.*, t.PC_DATE, t.PC_LONG_SHORT, t.PC_OPT_TYPE, t.PC_TYPE, t.PC_STATUS, t.PC_BussinType, t.PC_BeginName,
        t.PC_TransName, t.PC_EndName, t.PC_OUT_STOCK, t.PC_Plan_StartDateTime, t.PC_StartDateTime, t.PC_ArriveDateTime,
        t.PC_CARTYPE, t.PC_CAR_NO, t.PC_SJ_NAME, t.PC_VENCODE, t.PC_VENNAME, t.PC_AMT, t.PC_AMT_CCY, t.PC_TOTAL_AMT_RMB,
        t.PC_OPT_CODE, t.Recorder, t.RecordDate
FROM    dbo.TB_TransTruckDet d
        INNER JOIN dbo.TB_TransTruckInfo t ON t.PC_NO = d.PC_NO
GO
CREATE VIEW dbo.V_AttemBlanceBill
AS
SELECT  b.*
FROM    dbo.T_AttemBlanceBill b
GO
CREATE VIEW dbo.V_TB_AR_Info_B0809
AS
SELECT  a.BK_CHG_WB_NO, a.BK_CHG_WB_NO_S, b.*
FROM    dbo.TB_AR_Info a
        INNER JOIN dbo.TB_CustBookingInfo b ON b.BK_WB_NO = a.BK_WB_NO
GO
CREATE VIEW dbo.V_ReceivableByInfoFollow
AS
SELECT  r.TermOfPayment, r.AmountReceivable, r.ReceivedMoney, r.CurrencyType, ISNULL(er.Exchange_Rate, 1) AS rate
FROM    dbo.T_Balance_ReceivableInfo r
        LEFT JOIN dbo.T_baseBalanceExchange_Rate er ON er.Rate_Date = CONVERT(VARCHAR(7), r.TermOfPayment, 120)
            AND er.Balance_Currency = N'人民币'
            AND er.Contract_Currency = (CASE r.CurrencyType WHEN 'RMB' THEN N'人民币' WHEN 'HKD' THEN N'港币' WHEN 'USD' THEN N'美元' ELSE r.CurrencyType END)
GO
CREATE VIEW dbo.V_PayforByInfoFollow
AS
SELECT  MAX(p.PayDate) AS payDate,
        SUM(CASE p.CurrencyType WHEN 'RMB' THEN ISNULL(p.PayMoney, 0) ELSE 0 END) AS payRMB,
        SUM(CASE p.CurrencyType WHEN 'RMB' THEN ISNULL(p.PayedMoney, 0) ELSE 0 END) AS payedRMB,
        SUM(CASE p.CurrencyType WHEN 'HKD' THEN ISNULL(p.PayMoney, 0) ELSE 0 END) AS payHKD,
        SUM(CASE p.CurrencyType WHEN 'HKD' THEN ISNULL(p.PayedMoney, 0) ELSE 0 END) AS payedHKD,
        SUM(CASE p.CurrencyType WHEN 'USD' THEN ISNULL(p.PayMoney, 0) ELSE 0 END) AS payUSD,
        SUM(CASE p.CurrencyType WHEN 'USD' THEN ISNULL(p.PayedMoney, 0) ELSE 0 END) AS payedUSD,
        MAX(ISNULL(h.Exchange_Rate, 1)) AS rateHKD,
        MAX(ISNULL(u.Exchange_Rate, 1)) AS rateUSD
FROM    dbo.T_Balance_PayableInfoOfTrans p
        LEFT JOIN dbo.T_baseBalanceExchange_Rate h ON h.Rate_Date = CONVERT(VARCHAR(7), p.PayDate, 120)
            AND h.Balance_Currency = N'人民币' AND h.Contract_Currency = N'港币'
        LEFT JOIN dbo.T_baseBalanceExchange_Rate u ON u.Rate_Date = CONVERT(VARCHAR(7), p.PayDate, 120)
            AND u.Balance_Currency = N'人民币' AND u.Contract_Currency = N'美元'
WHERE   p.PayDate IS NOT NULL
GROUP BY CONVERT(VARCHAR(7), p.PayDate, 120)
GO

-- procedures: issue 3 (cost items, numbers, lookups)
CREATE PROCEDURE dbo.P_TB_BaseCostItemInfo_ADD
    @CostCode VARCHAR(20), @CostName NVARCHAR(20), @CostTypeName NVARCHAR(50), @CostType VARCHAR(10),
    @CostActType VARCHAR(10), @CostCcyCode VARCHAR(10), @CostClass VARCHAR(10)
AS
INSERT INTO dbo.TB_BaseCostItemInfo (CostCode, CostName, CostTypeName, CostType, CostActType, CostCcyCode, CostClass)
VALUES (@CostCode, @CostName, @CostTypeName, @CostType, @CostActType, @CostCcyCode, @CostClass)
GO
CREATE PROCEDURE dbo.P_TB_BaseCostItemInfo_Update
    @CostCode VARCHAR(20), @CostName NVARCHAR(20), @CostTypeName NVARCHAR(50), @CostType VARCHAR(10),
    @CostActType VARCHAR(10), @CostCcyCode VARCHAR(10), @CostClass VARCHAR(10)
AS
UPDATE dbo.TB_BaseCostItemInfo SET CostName = @CostName, CostTypeName = @CostTypeName, CostType = @CostType,
    CostActType = @CostActType, CostCcyCode = @CostCcyCode, CostClass = @CostClass
WHERE CostCode = @CostCode
GO
CREATE PROCEDURE dbo.P_TB_BaseCostItemInfo_Delete
    @CostCode VARCHAR(20)
AS
DELETE FROM dbo.TB_BaseCostItemInfo WHERE CostCode = @CostCode
GO
-- the city (parent area) of a district: as a result set, and in @rst / @rstcode
CREATE PROCEDURE dbo.P_baseAttem_Area_SlectCityNameandCode
    @Area_Name NVARCHAR(50),
    @rst NVARCHAR(100) = NULL OUTPUT,
    @rstcode VARCHAR(100) = NULL OUTPUT
AS
BEGIN
    SELECT @rst = c.Area_Name, @rstcode = c.Area_Code
    FROM dbo.T_baseAttem_Area a INNER JOIN dbo.T_baseAttem_Area c ON c.Area_Code = a.Area_ParentCode
    WHERE a.Area_Name = @Area_Name
    SELECT c.Area_Name, c.Area_Code
    FROM dbo.T_baseAttem_Area a INNER JOIN dbo.T_baseAttem_Area c ON c.Area_Code = a.Area_ParentCode
    WHERE a.Area_Name = @Area_Name
END
GO
-- tracking nodes of a waybill in time order: in-scan, then departure and arrival of each dispatch order carrying it
CREATE FUNCTION dbo.GetExpressGoodsTrackInfo (@BusinessCode VARCHAR(30))
RETURNS @track TABLE (TrackNodeDate VARCHAR(19), TrackNode NVARCHAR(200))
AS
BEGIN
    INSERT INTO @track (TrackNodeDate, TrackNode)
    SELECT CONVERT(VARCHAR(19), n.NodeDate, 120), n.Node
    FROM (SELECT MIN(BK_SCAN_INTIME) AS NodeDate, N'已入仓' AS Node
          FROM dbo.TB_InStockLabelList WHERE BK_WB_NO = @BusinessCode
          UNION ALL
          SELECT p.PC_StartDateTime, ISNULL(p.PC_BeginName, '') + N' 已发车 ' + p.PC_NO
          FROM dbo.TB_TransTruckInfo p WHERE p.PC_NO IN (SELECT PC_NO FROM dbo.TB_TransTruckDet WHERE PC_WB_NO = @BusinessCode)
          UNION ALL
          SELECT p.PC_ArriveDateTime, CASE p.PC_OPT_TYPE WHEN 'DS' THEN N'已签收' ELSE ISNULL(p.PC_EndName, '') + N' 已到达 ' + p.PC_NO END
          FROM dbo.TB_TransTruckInfo p WHERE p.PC_NO IN (SELECT PC_NO FROM dbo.TB_TransTruckDet WHERE PC_WB_NO = @BusinessCode)
         ) n
    WHERE n.NodeDate IS NOT NULL
    ORDER BY n.NodeDate
    RETURN
END
GO

-- procedures: issue 4 (read/list orders)

-- procedures: issue 5 (standard orders, shared goods procedures)

-- procedures: issue 6

-- procedures: issue 7

-- procedures: issue 8 (payables)

-- procedures: issue 9 (receivables, bookings)

-- procedures: issue 10 (fleet, GPS)

-- procedures: issue 11 (attachments, message)

-- procedures: issue 12 (partner push)

-- procedures: issue 13 (reports)

-- procedures: issue 14 (generic)
-- one page of a table or view, ordered by @OrderColumns; page count and row count out
CREATE PROCEDURE dbo.p_pagee
    @PageNo INT,
    @pageSize INT,
    @TableName NVARCHAR(1000),
    @OrderColumns NVARCHAR(200),
    @pagenum INT = NULL OUTPUT,
    @totalnum INT = NULL OUTPUT
AS
BEGIN
    DECLARE @sql NVARCHAR(2000), @first INT, @last INT
    SET @sql = N'SELECT @n = COUNT(*) FROM ' + @TableName
    EXEC sp_executesql @sql, N'@n INT OUTPUT', @n = @totalnum OUTPUT
    SET @pagenum = (@totalnum + @pageSize - 1) / @pageSize
    SET @first = (@PageNo - 1) * @pageSize + 1
    SET @last = @PageNo * @pageSize
    SET @sql = N'SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY ' + @OrderColumns + N') AS RowNo, T.* FROM '
        + @TableName + N' T) TT WHERE TT.RowNo BETWEEN @first AND @last'
    EXEC sp_executesql @sql, N'@first INT, @last INT', @first = @first, @last = @last
END
GO

