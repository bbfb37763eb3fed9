<?xml version="1.0" encoding="utf-8"?>
<!-- Renders the receipt (UPO) as an HTML table: each element of the root, with its value. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/*">
    <html>
      <body>
        <table>
          <xsl:for-each select="*">
            <tr><th><xsl:value-of select="local-name()" /></th><td><xsl:value-of select="." /></td></tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
