-- Base de datos de la API (ServicioPrecios): tablas y procedimientos que usan los repositorios.
-- T-SQL en lotes separados por GO (sqlcmd); el SQL Server stand-in de stubs/SqlServer lo carga igual.

CREATE TABLE TASA_CAMBIO (
    Fecha DATETIME NOT NULL,
    Valor DECIMAL(18, 4) NOT NULL
);
GO

CREATE TABLE IMPUESTOS (
    Codigo INT NOT NULL PRIMARY KEY,
    PorcentajeImpuesto DECIMAL(18, 2) NOT NULL
);
GO

CREATE TABLE INVENTARIO (
    CodigoBarra VARCHAR(50) NOT NULL PRIMARY KEY,
    Referencia VARCHAR(50),
    Nombre VARCHAR(100),
    Existencia DECIMAL(18, 2),
    PrecioDetal DECIMAL(18, 2),
    PrecioMayor DECIMAL(18, 2),
    PrecioAfiliado DECIMAL(18, 2),
    PrecioPromocion DECIMAL(18, 2),
    Promocion BIT,
    FechaInicial VARCHAR(10),
    FechaFinal VARCHAR(10),
    TipoImpuesto INT
);
GO

CREATE TABLE SUCURSALES (
    Nombre VARCHAR(100) NOT NULL
);
GO

CREATE PROCEDURE ApiBuscarTest AS
SELECT Nombre FROM SUCURSALES;
GO

CREATE TABLE VALORES (
    IdTabla VARCHAR(20) NOT NULL,
    Descripcion VARCHAR(100)
);
GO

CREATE PROCEDURE ApiBuscarValores AS
SELECT IdTabla, Descripcion FROM VALORES;
GO

CREATE TABLE TOMA_FISICA_MAE (
    NumeroPagina INT NOT NULL PRIMARY KEY,
    Fecha DATETIME NOT NULL,
    Observacion VARCHAR(200)
);
GO

CREATE TABLE TOMA_FISICA_DET (
    NumeroPagina INT NOT NULL,
    Item INT NOT NULL,
    CodigoBarra VARCHAR(50) NOT NULL,
    Cantidad INT NOT NULL,
    PRIMARY KEY (NumeroPagina, Item)
);
GO

-- Crea la pagina si no existe; con @Valor = 1 la nueva cantidad reemplaza las lineas anteriores del codigo
CREATE PROCEDURE ApiProcesarToma @CodigoBarra VARCHAR(50), @NumeroPagina INT, @Observacion VARCHAR(200), @Cantidad INT, @Valor BIT AS
INSERT INTO TOMA_FISICA_MAE (NumeroPagina, Fecha, Observacion)
SELECT @NumeroPagina, GETDATE(), @Observacion
WHERE NOT EXISTS (SELECT 1 FROM TOMA_FISICA_MAE WHERE NumeroPagina = @NumeroPagina);
DELETE FROM TOMA_FISICA_DET WHERE NumeroPagina = @NumeroPagina AND CodigoBarra = @CodigoBarra AND @Valor = 1;
INSERT INTO TOMA_FISICA_DET (NumeroPagina, Item, CodigoBarra, Cantidad)
SELECT @NumeroPagina, ISNULL(MAX(Item), 0) + 1, @CodigoBarra, @Cantidad FROM TOMA_FISICA_DET WHERE NumeroPagina = @NumeroPagina;
GO

CREATE PROCEDURE ApiBuscarTomaFisicaMae AS
SELECT NumeroPagina, Fecha, Observacion FROM TOMA_FISICA_MAE ORDER BY NumeroPagina;
GO

CREATE PROCEDURE ApiBuscarTomaFisicaPost @NumeroPagina INT, @CodigoBarra VARCHAR(50) AS
SELECT I.CodigoBarra, I.Referencia, I.Nombre, @NumeroPagina AS NumeroPagina,
    ISNULL((SELECT SUM(D.Cantidad) FROM TOMA_FISICA_DET D WHERE D.NumeroPagina = @NumeroPagina AND D.CodigoBarra = I.CodigoBarra), 0) AS Cantidad
FROM INVENTARIO I WHERE I.CodigoBarra = @CodigoBarra;
GO

CREATE PROCEDURE ApiBuscarTomaFisicaDetalle @NumeroPagina INT AS
SELECT D.NumeroPagina, D.Item, D.CodigoBarra, I.Nombre, D.Cantidad
FROM TOMA_FISICA_DET D LEFT JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
WHERE D.NumeroPagina = @NumeroPagina ORDER BY D.Item;
GO

CREATE PROCEDURE ApiBuscarTomaFisicaTotal @NumeroPagina INT AS
SELECT D.NumeroPagina, D.CodigoBarra, I.Nombre, SUM(D.Cantidad) AS Cantidad
FROM TOMA_FISICA_DET D LEFT JOIN INVENTARIO I ON I.CodigoBarra = D.CodigoBarra
WHERE D.NumeroPagina = @NumeroPagina GROUP BY D.NumeroPagina, D.CodigoBarra, I.Nombre ORDER BY D.CodigoBarra;
GO
