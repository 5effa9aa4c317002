<?xml version="1.0" encoding="UTF-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/Log">
    <html>
      <body>
        <table border="1">
          <tr><th>用户</th><th>日期</th><th>操作</th></tr>
          <xsl:for-each select="Item">
            <tr><td><xsl:value-of select="User"/></td><td><xsl:value-of select="Date"/></td><td><xsl:value-of select="Message"/></td></tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
